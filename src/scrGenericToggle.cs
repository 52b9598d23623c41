/*
 * Mirrors an integer preference on a toggle button. The state is read from PlayerPrefs each time
 * the button becomes visible and written back on DoToggle.
 */
using UnityEngine;

public class scrGenericToggle : MonoBehaviour
{
	public UIStateToggleBtn toggleBtn;
	public string prefString;
	public int defaultState;
	public int incrossDefaultState = -1;
	// Use this for initialization
	void Start ()
	{
		toggleBtn = this.GetComponent("UIStateToggleBtn") as UIStateToggleBtn;
	}
	
	void OnBecameVisible()
	{
		// A nonnegative incrossDefaultState replaces the default under IncrossIAP; the value -1
		// leaves the default unchanged.
		if (incrossDefaultState >= 0 && scrShopFramework.m_IAPType == scrShopFramework.IAPType.IncrossIAP)
		{
			defaultState = incrossDefaultState;
		}
		
		toggleBtn.SetToggleState(PlayerPrefs.GetInt(prefString, defaultState));
	}
	
	void DoToggle()
	{
		PlayerPrefs.SetInt(prefString, toggleBtn.StateNum);
	}
}
