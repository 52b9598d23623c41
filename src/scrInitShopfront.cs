/*
 * Opens the shop each time this object is enabled. It logs an analytics event and page view,
 * deactivates and dismisses every panel under the manager, then activates one panel, brings it in
 * and sets its tab on.
 */
using UnityEngine;

public class scrInitShopfront : MonoBehaviour 
{
	public UIPanelManager panelManager;
	public UIPanel bringin;
	public UIPanelTab tabButton;
	
	void OnEnable()
	{
		InitShopPanels();
	}
 	
	/// <summary>
	/// Does the same teardown as InitShopPanels but brings no panel back.
	/// </summary>
	public void HideShop()
	{
		UIPanel[] ps = panelManager.gameObject.GetComponentsInChildren<UIPanel>();
		foreach(UIPanel p in ps)
		{
			p.gameObject.SetActiveRecursively(false);
			p.Dismiss();
		}		
	}
	
	public void InitShopPanels()
	{
		Google.analytics.logEvent("/Siegecraft Android v1","Shop","Click","Open Shop",1);
		Google.analytics.logPageView("/Siegecraft Android v1 Shop");
		UIPanel[] ps = panelManager.gameObject.GetComponentsInChildren<UIPanel>();
		foreach(UIPanel p in ps)
		{
			p.gameObject.SetActiveRecursively(false);
			p.Dismiss();
		}
		// This comes after the loop, so the chosen panel ends up active even if it was among the
		// children just switched off.
		bringin.gameObject.SetActiveRecursively(true);
		panelManager.BringIn(bringin);
		tabButton.Value = true;
	}
}
