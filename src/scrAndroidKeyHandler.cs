/*
 * Turns the Escape key into a back action, and the Menu key too unless the shop's IAP type is
 * IncrossIAP. Which fields are set decides the action: switch panels, send a message to a script,
 * or quit. When the message target is a time keeper that is already paused, a Pause message
 * becomes a quit confirmation shown through an Android alert.
 */
using UnityEngine;

public class scrAndroidKeyHandler : MonoBehaviour
{
	public UIPanelManager backPanelManager;
	public UIPanel backPanel;
	public MonoBehaviour backScript;
	public string backFunctionName;
	public AudioSource backSound;
	
	private scrGameManager gameManager;
	
	private bool IsIncross
	{
		get { return scrShopFramework.m_IAPType == scrShopFramework.IAPType.IncrossIAP; }
	}
	
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
// Searches the scene only while the cached reference is null.
GetGameManagerReference();
		if(Input.GetKeyUp("escape") || (!IsIncross && Input.GetKeyUp(KeyCode.Menu))){
			if(backPanelManager != null){
				backSound.Play();
				if(backScript != null) backScript.SendMessage(backFunctionName);
				// With a panel manager set, the script message is sent before the panel switch.
				backPanelManager.BringIn(backPanel);
			}
			else if(backScript != null){
				if(backFunctionName == "Pause") {
					scrTimeKeeper tk = backScript.GetComponent<scrTimeKeeper>();
					if (tk.b_paused) {
				        // The handler is subscribed just before the alert is shown and removes
				        // itself when a button is clicked.
				        EtceteraAndroidManager.alertButtonClickedEvent += ButtonPressedDelegate;
				        EtceteraAndroid.showAlert( I18n.GetI18nStringFromTag( "CONFIRM_QUIT_GAME" ), string.Empty, "Yes", "No" );
					} else {
						backSound.Play();
					    backScript.SendMessage(backFunctionName);
					}
				} else {
					backSound.Play();
					backScript.SendMessage(backFunctionName);
				}
			}
			else{
				backSound.Play();
				// With neither a panel manager nor a script assigned, back quits the application
				// outright.
				Application.Quit();
			}
		}
		
	}
	
	public void ButtonPressedDelegate( string text ) 
	{
		// Unsubscribes on every reply, so a later alert starts from its own fresh subscription;
		// only the Yes label quits.
		EtceteraAndroidManager.alertButtonClickedEvent -= ButtonPressedDelegate;
		if( text == "Yes" ) {
			Application.Quit();
		}
	}
	
	private void GetGameManagerReference() {
		if (gameManager == null) {
            gameManager = (scrGameManager)FindObjectOfType(typeof(scrGameManager));
        }
	}
}
