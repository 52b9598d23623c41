/*
 * Applies one menu step. It dismisses the listed managers and brings in panels[i] on bringin[i],
 * so panels needs at least as many entries. Then it runs each child step recursively and, on
 * iPhone only, shows or hides the activity spinner.
 */
using UnityEngine;

public class scrPanelControl : MonoBehaviour {

	public UIPanelManager[] dismiss;
	public UIPanelManager[] bringin;
	
	public UIPanel[] panels;
	
	public scrPanelControl[] children;
	
	public bool showSpinner;
	public bool hideSpinner;
	
	public void DoPanelControl() {
		
		foreach (UIPanelManager p in dismiss) {
			p.Dismiss();
		}
		
		int index = 0;
		foreach (UIPanelManager p in bringin) {
			p.BringIn(panels[index]);
			index++;
		}
			
		foreach (scrPanelControl p in children) {
			p.DoPanelControl();
		}
		
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			if (showSpinner) {
				EtceteraBinding.showActivityView();
			}
			if (hideSpinner) {
				EtceteraBinding.hideActivityView();
			}
		}
	}
}
