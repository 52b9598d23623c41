/*
 * Drives one reusable dialog. ShowDialog fills the title and body and shows either the single okay
 * button or the yes and no pair, and the overload taking a GameObject also shows that object.
 * PressYes and PressNo hide the dialog and any extra object, then raise ButtonPressed with "Yes"
 * or "No". Start clears both texts and hides the dialog.
 */
using UnityEngine;
using System;
using System.Collections;

public class scrPopupDialog : MonoBehaviour {	
	public SpriteText 							sptTitle, sptBody;
	public UIButton 							btnYes, btnNo, btnOkay;
	
	public GameObject							dialog;
	protected GameObject						extra;
	public GameObject							fullBlocker, halfBlocker;
	
	/// <summary>
	/// Listeners receive the pressed button's label; with no subscribers a press only closes the
	/// dialog.
	/// </summary>
	public event System.Action<string>	ButtonPressed;
	
	public void PressYes () {
		if(extra != null) {
			extra.SetActiveRecursively(false);	
		}		
		dialog.SetActiveRecursively(false);
		
		if(ButtonPressed != null) {
			ButtonPressed("Yes");
		}
	}
	
	private void PressNo () {
		if(extra != null) {
			extra.SetActiveRecursively(false);	
		}		
		dialog.SetActiveRecursively(false);
		
		if(ButtonPressed != null) {
			ButtonPressed("No");
		}		
	}
	
	public void ShowDialogDelayed(string title, string body, bool okay, float delay) {
		StartCoroutine(_ShowDialog(title, body, okay, delay));
	}
	
	/// <summary>
	/// Waits the delay, then shows the dialog without an extra object.
	/// </summary>
	private IEnumerator _ShowDialog(string title, string body, bool okay, float delay) {
		yield return new WaitForSeconds(delay);
		ShowDialog(title, body, okay);
	}
	
	/// <summary>
	/// The extra object is assigned after the three-argument call, because that call resets extra
	/// to null.
	/// </summary>
	public void ShowDialog(string title, string body, bool okay, GameObject go) {
		ShowDialog(title, body, okay);
		extra 									= go;
		extra.SetActiveRecursively(true);
	}
	
	public void ShowDialog(string title, string body, bool okay) {
		extra 									= null;
		
		dialog.SetActiveRecursively(true);
		sptTitle.Text 							= title;
		sptBody.Text 							= body;
		// True gives a single-button notice; false gives a yes or no choice.
		if(okay) {
			btnYes.gameObject.SetActiveRecursively(false);
			btnNo.gameObject.SetActiveRecursively(false);
			btnOkay.gameObject.SetActiveRecursively(true);
			Debug.Log("did okay");
		} else {
			btnYes.gameObject.SetActiveRecursively(true);
			btnNo.gameObject.SetActiveRecursively(true);
			btnOkay.gameObject.SetActiveRecursively(false);
			Debug.Log("did no okay");
		}
	}
	
	public void HideAllButtons( ) {
		btnYes.gameObject.SetActiveRecursively(false);
		btnNo.gameObject.SetActiveRecursively(false);
		btnOkay.gameObject.SetActiveRecursively(false);
	}
	
	/// <summary>
	/// Only the full blocker is switched off; halfBlocker is not touched here.
	/// </summary>
	public void ActivateHalfBlocker() {
		fullBlocker.active 						= false;
	}
	
	private void Start () {
		sptTitle.Text 							= string.Empty;
		sptBody.Text 							= string.Empty;
		
		dialog.SetActiveRecursively(false);
	}	
}
