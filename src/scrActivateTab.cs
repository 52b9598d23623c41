/*
 * Each time this object is enabled, it sets the linked panel tab's Value to true.
 */
using UnityEngine;

public class scrActivateTab : MonoBehaviour
{
	public UIPanelTab tabButton;

	private void OnEnable()
	{
		this.tabButton.Value = true;
	}
}
