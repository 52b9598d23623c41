/*
 * Keeps the player's coin balance in PlayerPrefs, mirrors it in a static cache and an on-screen
 * label, and sells coin packs through whichever store m_IAPType selects. BuyCoins routes a pack
 * index to the matching store path. Off Android, that path credits the pack at once. On Android,
 * it sets inProgress and coinPackIndex and starts a store purchase. The store's result event,
 * subscribed in OnEnable, credits coinPackCounts[coinPackIndex] on success and clears both fields
 * on any outcome. UseCoins spends coins and, when the player is short, offers to slide the coin
 * panel in.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class scrShopFramework : MonoBehaviour
{
	/// <summary>
	/// Shows the balance. Start copies it into the static _coinLabel so static methods and store
	/// callbacks can refresh it.
	/// </summary>
	public SpriteText	coinLabel;
	/// <summary>
	/// shopFront and coinPanel are used only by BringInCoinsPanelDelayed, after the player accepts
	/// the "get more coins" prompt.
	/// </summary>
	public UIPanelManager	shopFront;
	public UIPanel		coinPanel = null;
	
	
	#region IAP Stuff
	
	/// <summary>
	/// Selects the store backend. BuyCoins, OnEnable and OnDisable act only for AndroidMarketIAP,
	/// IncrossIAP and AmazonIAP. With any other value, buying does nothing and no store events are
	/// subscribed.
	/// </summary>
	public enum IAPType
	{
		AndroidMarketIAP,
		IncrossIAP,
		AmazonIAP, FreeVersion, CalmevanIAP
	}
	
	/// <summary>
	/// PlayerPrefs key for the spendable balance. Every read and write of the balance in this class
	/// goes through this key.
	/// </summary>
	public static string	coinsAvailable		= "coins.avail.beta01";
	public static string	coinsLifetime		= "coins.life.beta01";
	
	/// <summary>
	/// Static cache of the balance, shared by all instances and updated alongside each PlayerPrefs
	/// write.
	/// </summary>
	private static int		_coinsAvailable		= 0;
	/// <summary>
	/// Static so that AddCoins, which has no instance, can refresh the label. It stays null until
	/// an instance with a label has started.
	/// </summary>
	private static SpriteText	_coinLabel		= null;
	/// <summary>
	/// Index of the pack whose store purchase is in flight, or -1 when none is. Success handlers
	/// read it to decide how many coins to grant, so it must be set before the store call.
	/// </summary>
	private int				coinPackIndex		= -1;
	/// <summary>
	/// Holds the chosen pack while the confirmation dialog is open, because the button callback
	/// receives only the button text.
	/// </summary>
	private int				incrossTempIndex	= -1;
	
	/// <summary>
	/// Coins granted per pack. Each pack table below is indexed in parallel with this one and has
	/// six entries, so valid pack indices are 0 to 5.
	/// </summary>
	private static int[] coinPackCounts = new int[]
	{
		100000,
		250000,
		750000,
		2000000,
		5000000,
		15000000
	};
	
	/// <summary>
	/// Suffix appended after a build-specific prefix and ".coinpack" to form the Android market
	/// product id. For example, index 2 ends the id with ".coinpack.03".
	/// </summary>
	private static string[] coinPackIap = new string[]
	{
		".01",
		".02",
		".03",
		".04",
		".05",
		".06"
	};
	
	/// <summary>
	/// Product ids passed to IncrossIAPAndroid.purchaseProduct, by pack index.
	/// </summary>
	private static string[] coinPackIapIncross = new string[]
	{
		"0900473555",
		"0900473554",
		"0900473552",
		"0900473550",
		"0900473549",
		"0900473548"
	};
	
	/// <summary>
	/// Price shown in the Incross confirmation dialog, by pack index. It is only displayed, never
	/// charged here.
	/// </summary>
	private static int[] coinPackCostsIncross = new int[]
	{
		1000,
		2000,
		4000,
		8000,
		15000,
		30000
	};
	
	/// <summary>
	/// Amazon SKUs by pack index, sent unchanged to initiatePurchaseRequest.
	/// </summary>
	public static string[] coinPackIapAmazon = new string[]
	{
		"siegecraft.coinpack.01",
		"siegecraft.coinpack.02",
		"siegecraft.coinpack.03",
		"siegecraft.coinpack.04",
		"siegecraft.coinpack.05",
		"siegecraft.coinpack.06"
	};
	
	#endregion	// IAP Stuff



	private void Start()
	{
		// Loads the stored balance, defaulting to 0 when the key has never been written.
		_coinsAvailable = PlayerPrefs.GetInt( coinsAvailable, 0 );
		
		if( coinLabel != null )
		{
			_coinLabel = coinLabel;
			coinLabel.Text = scrScoreKeeper.FormatScore( _coinsAvailable );
		}
	}
	
	/// <summary>
	/// Adds addCount to the stored balance and refreshes the label; a negative addCount subtracts.
	/// It re-reads PlayerPrefs first, so the cache cannot overwrite a newer stored value. For
	/// example, stored 1000 plus addCount 250 writes and shows 1250. It does not call
	/// PlayerPrefs.Save.
	/// </summary>
	public static void AddCoins( int addCount )
	{
		_coinsAvailable = PlayerPrefs.GetInt( coinsAvailable, 0 );
		_coinsAvailable += addCount;
		
		PlayerPrefs.SetInt( coinsAvailable, _coinsAvailable );
		
		if( _coinLabel != null )
		{
			_coinLabel.Text = scrScoreKeeper.FormatScore( _coinsAvailable );
		}
	}
	
	/// <summary>
	/// Dispatches on the static m_IAPType. iapIndex must be 0–5, because every store path indexes
	/// the pack tables with it.
	/// </summary>
	public void BuyCoins( int iapIndex )
	{
		if( m_IAPType == IAPType.AndroidMarketIAP )
		{
			BuyCoinsAndroidMarketIAP( iapIndex );
		}
		else if( m_IAPType == IAPType.IncrossIAP )
		{
			BuyCoinsIncrossIAP( iapIndex );
		}
		else if( m_IAPType == IAPType.AmazonIAP )
		{
			BuyCoinsAmazonIAP( iapIndex );
		}
	}
	
	public void BuyCoinsAndroidMarketIAP( int iapIndex )
	{
		string iapPid = "";
		// Picks the product id prefix from the build flavour. An unrecognised build logs an error
		// and falls back to the standard prefix.
		if( Util.IsStandardFull )
			iapPid = "siegecraft";
		else if( Util.IsStandardLite )
			iapPid = "siegecraftlite";
		else if( Util.IsTHDFull )
			iapPid = "siegecraftthd";
		else if( Util.IsTHDLite )
			iapPid = "siegecraftthdlite";
		else
		{
			Debug.LogError( "Unknwon build type - not thd or normal, not lite or normal." );
			iapPid = "siegecraft";
		}
		
		// For example, iapIndex 0 appends ".coinpack.01".
		iapPid += ".coinpack" + coinPackIap[iapIndex];
		
		Debug.Log( "Buying iap pack [" + iapPid + "]." );
		
		BuyAndroidMarketIAP( iapPid, iapIndex );
	}
	
	private void BuyAndroidMarketIAP( string iapPid, int index )
	{
		
		// Off Android no store is contacted: the pack is credited directly, and inProgress is
		// neither checked nor set.
		if( Application.platform != RuntimePlatform.Android )
		{
			coinPackIndex = index;
			// Test code for testing on the iPhone itself...
			_coinsAvailable += coinPackCounts[coinPackIndex];
			
			PlayerPrefs.SetInt( coinsAvailable, _coinsAvailable );
			
			if( _coinLabel != null )
			{
				_coinLabel.Text = scrScoreKeeper.FormatScore( _coinsAvailable );
			}
		}
		else if( inProgress == false
				&& Application.platform == RuntimePlatform.Android )
		{
			// On Android a purchase starts only when none is in flight and billingSupportedEvent
			// has reported support. If a purchase is in flight the call does nothing; if billing
			// is unsupported it shows an error alert.
			if( billingSupported )
			{
				// Set before the store call and cleared by each result handler, so a second tap
				// while waiting is ignored.
				inProgress = true;
				
				Debug.Log( "trying to buy" );
				
				coinPackIndex = index;
				IABAndroid.purchaseProduct( iapPid );
			}
			else
			{
				EtceteraAndroid.showAlert( "Error", "Market not reachable.", "Okay" );
			}
		}
	}
	
	
	public void BuyCoinsIncrossIAP( int iapIndex )
	{
		// Stored before either branch, because BuyCoinsIncrossIAPConfirmed reads the index from
		// this field rather than from a parameter.
		incrossTempIndex = iapIndex;
		
		// The editor skips the confirmation dialog and goes straight to the purchase.
		if( Application.isEditor )
		{
			BuyCoinsIncrossIAPConfirmed();
		}
		else
		{
			// Subscribed before the alert is shown. IncrossIAPButtonPressed removes it again after
			// any button.
			EtceteraAndroidManager.alertButtonClickedEvent += IncrossIAPButtonPressed;
			int coins = coinPackCounts[iapIndex];
			int cost = coinPackCostsIncross[iapIndex];
			
			// N0 formats with the current culture's group separators and no decimals, e.g. 250000
			// becomes "250,000" under an English culture.
			string line1 = coins.ToString("N0") + I18n.GetI18nStringFromTag("BUY_IAP_CONFIRM_LINE1");
			string line2 = I18n.GetI18nStringFromTag("BUY_IAP_CONFIRM_LINE2_PREFIX")
							+ cost.ToString("N0")
							+ I18n.GetI18nStringFromTag("BUY_IAP_CONFIRM_LINE2_SUFFIX");
								
			EtceteraAndroid.showAlert( line1, line2, I18n.GetI18nStringFromTag("YES"), I18n.GetI18nStringFromTag("NO") );
		}
	}
	
	/// <summary>
	/// Receives the tapped button's text. Either the localized YES string or a literal "Yes"
	/// confirms; any other text cancels. Unsubscribing afterwards keeps later alerts from
	/// triggering a purchase again.
	/// </summary>
	public void IncrossIAPButtonPressed(string text)
	{
		Debug.Log("##### Incross IAP Button pressed - text = [" + text + "].");
		if ( text == I18n.GetI18nStringFromTag("YES")
			|| text == "Yes") {
			Debug.Log("##### Incross IAP Button pressed (YES) - buying coins...");
			BuyCoinsIncrossIAPConfirmed();
		}
		
		EtceteraAndroidManager.alertButtonClickedEvent -= IncrossIAPButtonPressed;
	}
	
	/// <summary>
	/// Continues a confirmed Incross purchase for the pack saved in incrossTempIndex.
	/// </summary>
	public void BuyCoinsIncrossIAPConfirmed() {
		int index = incrossTempIndex;
		string iapPid = coinPackIapIncross[index];
		Debug.Log(iapPid);
		
		BuyIncrossIAP( iapPid, index );
	}
	
	private void BuyIncrossIAP( string iapPid, int index )
	{
		
		// Off Android this credits the pack directly, as the other store paths do.
		if( Application.platform != RuntimePlatform.Android )
		{
			coinPackIndex = index;
			_coinsAvailable += coinPackCounts[coinPackIndex];
			
			PlayerPrefs.SetInt( coinsAvailable, _coinsAvailable );
			
			if( _coinLabel != null )
			{
				_coinLabel.Text = scrScoreKeeper.FormatScore( _coinsAvailable );
			}
		}
		else if( inProgress == false
				&& Application.platform == RuntimePlatform.Android )
		{
			// Unlike the Android market path, there is no billing-support check here; only the
			// inProgress gate applies.
			inProgress = true;
			
			Debug.Log( "trying to buy" );
			
			coinPackIndex = index;
			IncrossIAPAndroid.purchaseProduct( iapPid );
		}
	}
	
	
	public void BuyCoinsAmazonIAP( int iapIndex )
	{
		// Amazon SKUs are used as-is, with no build prefix.
		string iapPid = coinPackIapAmazon[iapIndex];
		
		Debug.Log( "Amazong buying coin pack [" + iapPid + "]." );
		
		BuyAmazonIAP( iapPid, iapIndex );
	}
	
	private void BuyAmazonIAP( string iapPid, int index )
	{
		
		if( Application.platform != RuntimePlatform.Android )
		{
			coinPackIndex = index;
			_coinsAvailable += coinPackCounts[coinPackIndex];
			
			PlayerPrefs.SetInt( coinsAvailable, _coinsAvailable );
			
			if( _coinLabel != null )
			{
				_coinLabel.Text = scrScoreKeeper.FormatScore( _coinsAvailable );
			}
		}
		else if( inProgress == false
				&& Application.platform == RuntimePlatform.Android )
		{
			// Cleared by amazonPurchaseFailedEvent or amazonPurchaseSuccessful.
			inProgress = true;
			
			Debug.Log( "Amazon trying to buy [" + iapPid + "], index [" + index + "]." );
			
			coinPackIndex = index;
			AmazonIAP.initiatePurchaseRequest( iapPid );
		}
	}
	
	/// <summary>
	/// Spends count coins if the stored balance covers it, and returns whether it did. It reads
	/// PlayerPrefs, not the cache. For example, 500 stored and count 800 gives -300: nothing is
	/// written, the "get more coins" prompt appears, and false is returned. A count of 0 always
	/// succeeds. The write is not saved to disk here.
	/// </summary>
	public bool UseCoins( int count )
	{
		int result = PlayerPrefs.GetInt( coinsAvailable, 0 ) - count;
		
		if( result >= 0 )
		{
			PlayerPrefs.SetInt( coinsAvailable, result );
			_coinsAvailable = result;
			
			if( _coinLabel != null )
			{
				_coinLabel.Text = scrScoreKeeper.FormatScore( _coinsAvailable );
			}
		}
		else
		{
			// The platform alerts offer "No" and "Yes"; ButtonPressedDelegate acts only on "Yes".
			if( Application.platform == RuntimePlatform.IPhonePlayer )
			{
				EtceteraManager.alertButtonClicked += ButtonPressedDelegate;
				EtceteraBinding.showAlertWithTitleMessageAndButtons(    "You don't have enough coins!", "Get more coins?", "No", "Yes");
			}
			if( Application.platform == RuntimePlatform.Android ) {
				EtceteraAndroidManager.alertButtonClickedEvent += ButtonPressedDelegate;
				EtceteraAndroid.showAlert( I18n.GetI18nStringFromTag("NOT_ENOUGH_COINS"), I18n.GetI18nStringFromTag("GET_MORE_COINS"), "No", "Yes" );
			}
			
			
			// The editor shows no alert, so it behaves as if "Yes" was chosen and brings the coin
			// panel in.
			if( Application.isEditor)
			{
				ButtonPressedDelegate("Yes");
			}
			
		}
		
		return result >= 0;
	}
	
	
	
	/// <summary>
	/// On "Yes", brings the coin panel in after a two-frame wait. It then drops its Android alert
	/// subscription, so it fires once per prompt.
	/// </summary>
	public void ButtonPressedDelegate (string text)
	{
		if (text == "Yes") {
			//move the panel in from across the screen
			StartCoroutine(BringInCoinsPanelDelayed(2));
		}
		EtceteraAndroidManager.alertButtonClickedEvent -= ButtonPressedDelegate;
	}
	
	
	/// <summary>
	/// Yields numFrames empty frames, so the panel transition runs from the coroutine afterwards
	/// rather than inside the alert callback.
	/// </summary>
	private IEnumerator BringInCoinsPanelDelayed(int numFrames)
	{
		for ( int i = 0; i < numFrames; i++ )
	    {
	        yield return null;
	    }
	
	    shopFront.BringIn(coinPanel);  
	}
	
	/// <summary>
	/// Returns the cached balance. PlayerPrefs is re-read only when the cache is negative.
	/// </summary>
	public static int GetCoinsAvailable()
	{
		if( _coinsAvailable < 0 )
		{
			_coinsAvailable = PlayerPrefs.GetInt( coinsAvailable, 0 );
		}
		return _coinsAvailable;
	}
	
	/// <summary>
	/// Subscribes only the store chosen by m_IAPType, so m_IAPType must be set before this
	/// component is enabled. OnDisable removes the set chosen by the value at that time, so
	/// changing m_IAPType in between leaves handlers attached.
	/// </summary>
	private void OnEnable()
	{
		if( m_IAPType == IAPType.AndroidMarketIAP )
		{
			IABAndroidManager.billingSupportedEvent += billingSupportedEvent;
			IABAndroidManager.purchaseSucceededEvent += purchaseSucceededEvent;
			IABAndroidManager.purchaseCancelledEvent += purchaseCancelledEvent;
			IABAndroidManager.purchaseRefundedEvent += purchaseRefundedEvent;
			IABAndroidManager.purchaseFailedEvent += purchaseFailedEvent;
			IABAndroidManager.transactionsRestoredEvent += transactionsRestoredEvent;
			IABAndroidManager.transactionRestoreFailedEvent += transactionRestoreFailedEvent;
			
			// Billing is initialised only on device. billingSupportedEvent later reports whether
			// purchases can be made.
			if( Application.platform == RuntimePlatform.Android ) {
				string key = "YOUR_GOOGLE_PLAY_LICENSE_KEY";
				IABAndroid.init( key );
			}
		}
		else if( m_IAPType == IAPType.IncrossIAP ) {
			IncrossIAPAndroidManager.onItemQueryCompleteEvent += itemQueryComplete;
			IncrossIAPAndroidManager.onItemPurchaseCompleteEvent += itemPurchaseComplete;
			IncrossIAPAndroidManager.onWholeQueryEvent += wholeQuery;
			IncrossIAPAndroidManager.onItemUseQueryEvent += itemUseQuery;
			IncrossIAPAndroidManager.onItemAuthInfoEvent += itemAuthInfo;
			IncrossIAPAndroidManager.onErrorEvent += error;
			IncrossIAPAndroidManager.onDlgErrorEvent += dialogueErrorOK;
			IncrossIAPAndroidManager.onDlgPurchaseCancelEvent += dialoguePurchaseCancel;
		}
		else if( m_IAPType == IAPType.AmazonIAP ) {
			AmazonIAPManager.itemDataRequestFailedEvent += amazonItemDataRequestFailed;
			AmazonIAPManager.itemDataRequestFinishedEvent += amazonItemDataRequestFinished;
			AmazonIAPManager.onGetUserIdResponseEvent += amazonGetUserIDResponse;
			AmazonIAPManager.onSdkAvailableEvent += amazonSDKAvailable;
			AmazonIAPManager.purchaseFailedEvent += amazonPurchaseFailedEvent;
			AmazonIAPManager.purchaseSuccessfulEvent += amazonPurchaseSuccessful;
			AmazonIAPManager.purchaseUpdatesRequestFailedEvent += amazonPurchaseUpdatesRequestFailed;
			AmazonIAPManager.purchaseUpdatesRequestSuccessfulEvent += amazonPurchaseUpdatesRequestSuccessful;
		}
	}
	
	/// <summary>
	/// Mirrors OnEnable so that store events no longer reach a disabled component.
	/// </summary>
	private void OnDisable()
	{
		if( m_IAPType == IAPType.AndroidMarketIAP )
		{
			IABAndroidManager.billingSupportedEvent -= billingSupportedEvent;
			IABAndroidManager.purchaseSucceededEvent -= purchaseSucceededEvent;
			IABAndroidManager.purchaseCancelledEvent -= purchaseCancelledEvent;
			IABAndroidManager.purchaseRefundedEvent -= purchaseRefundedEvent;
			IABAndroidManager.purchaseFailedEvent -= purchaseFailedEvent;
			IABAndroidManager.transactionsRestoredEvent -= transactionsRestoredEvent;
			IABAndroidManager.transactionRestoreFailedEvent -= transactionRestoreFailedEvent;
		}
		else if( m_IAPType == IAPType.IncrossIAP ) {
			IncrossIAPAndroidManager.onItemQueryCompleteEvent -= itemQueryComplete;
			IncrossIAPAndroidManager.onItemPurchaseCompleteEvent -= itemPurchaseComplete;
			IncrossIAPAndroidManager.onWholeQueryEvent -= wholeQuery;
			IncrossIAPAndroidManager.onItemUseQueryEvent -= itemUseQuery;
			IncrossIAPAndroidManager.onItemAuthInfoEvent -= itemAuthInfo;
			IncrossIAPAndroidManager.onErrorEvent -= error;
			IncrossIAPAndroidManager.onDlgErrorEvent -= dialogueErrorOK;
			IncrossIAPAndroidManager.onDlgPurchaseCancelEvent -= dialoguePurchaseCancel;
		}
		else if( m_IAPType == IAPType.AmazonIAP ) {
			AmazonIAPManager.itemDataRequestFailedEvent -= amazonItemDataRequestFailed;
			AmazonIAPManager.itemDataRequestFinishedEvent -= amazonItemDataRequestFinished;
			AmazonIAPManager.onGetUserIdResponseEvent -= amazonGetUserIDResponse;
			AmazonIAPManager.onSdkAvailableEvent -= amazonSDKAvailable;
			AmazonIAPManager.purchaseFailedEvent -= amazonPurchaseFailedEvent;
			AmazonIAPManager.purchaseSuccessfulEvent -= amazonPurchaseSuccessful;
			AmazonIAPManager.purchaseUpdatesRequestFailedEvent -= amazonPurchaseUpdatesRequestFailed;
			AmazonIAPManager.purchaseUpdatesRequestSuccessfulEvent -= amazonPurchaseUpdatesRequestSuccessful;
		}
	}
	
	
#region Android Market IAP Events
	
	/// <summary>
	/// Stores the support flag that gates BuyAndroidMarketIAP, and resets any purchase state.
	/// </summary>
	void billingSupportedEvent( bool isSupported )
	{
		Debug.Log( "billingSupportedEvent: " + isSupported );
		billingSupported = isSupported;

		inProgress = false;
		coinPackIndex = -1;
	}


	/// <summary>
	/// Credits the pack only when the returned product id matches the id rebuilt from
	/// coinPackIndex; either way the in-flight state is cleared at the end. The analytics call
	/// indexes coinPackCounts, so coinPackIndex must still hold the purchased pack when this runs.
	/// </summary>
	void purchaseSucceededEvent( string productId )
	{
		Google.analytics.logEvent( "/Siegecraft Android v1", "Shop", "Click", "Buy coins - " + productId, coinPackCounts[coinPackIndex] );
		
		Debug.Log( "purchaseSucceededEvent: " + productId );
		EtceteraAndroid.hideProgressDialog();
		
		// Here the expected prefix comes from the GPU name. A name containing "tegra", in any
		// case, selects the thd prefix; any other name selects the standard one.
		string graphicsDeviceName = SystemInfo.graphicsDeviceName;
		bool	isTegra = graphicsDeviceName.ToLower().Contains("tegra");
		
		string pid;
		if ( isTegra ) {
			pid = "siegecraftthd" + ".coinpack" + coinPackIap[coinPackIndex];
		}
		else {
			pid = "siegecraft" + ".coinpack" + coinPackIap[coinPackIndex];
		}
		Debug.Log(pid);
		
		// A mismatch grants nothing, but the purchase still ends below.
		if( pid == productId)
		{
			_coinsAvailable += coinPackCounts[coinPackIndex];
			PlayerPrefs.SetInt( coinsAvailable, _coinsAvailable );
			// Saved immediately so that a granted purchase persists on disk.
			PlayerPrefs.Save();
			
			if( _coinLabel != null )
			{
				_coinLabel.Text = scrScoreKeeper.FormatScore( _coinsAvailable );
			}
		}
		
		inProgress = false;
		coinPackIndex = -1;
	}


	void purchaseCancelledEvent( string productId )
	{
		Debug.Log( "purchaseCancelledEvent: " + productId );
		EtceteraAndroid.hideProgressDialog();
		
		inProgress = false;
		coinPackIndex = -1;
	}


	/// <summary>
	/// Only clears purchase state; coins already granted are not taken back.
	/// </summary>
	void purchaseRefundedEvent( string productId )
	{
		Debug.Log( "purchaseRefundedEvent: " + productId );

		inProgress = false;
		coinPackIndex = -1;
	}


	void purchaseFailedEvent( string productId )
	{
		Debug.Log( "purchaseFailedEvent: " + productId );
		EtceteraAndroid.hideProgressDialog();
		
		inProgress = false;
		coinPackIndex = -1;
	}
	
	
	void transactionsRestoredEvent()
	{
		Debug.Log( "transactionsRestoredEvent" );
		
		inProgress = false;
		coinPackIndex = -1;
	}
	
	void transactionRestoreFailedEvent( string error )
	{
		Debug.Log( "transactionRestoreFailedEvent: " + error );
		
		inProgress = false;
		coinPackIndex = -1;
	}
	
#endregion // Android Market IAP Events
	
		
#region Incross IAP Events
	
	void itemQueryComplete()
	{
		Debug.Log( "Incross itemQueryComplete event");
	}
	
	/// <summary>
	/// Credits the in-flight pack without checking which product completed, then clears state.
	/// </summary>
	void itemPurchaseComplete()
	{
		Debug.Log( "Incross purchaseSucceededEvent");
		EtceteraAndroid.hideProgressDialog();
		
		_coinsAvailable += coinPackCounts[coinPackIndex];
		PlayerPrefs.SetInt( coinsAvailable, _coinsAvailable );
		PlayerPrefs.Save();
		
		if( _coinLabel != null )
		{
			_coinLabel.Text = scrScoreKeeper.FormatScore( _coinsAvailable );
		}
		
		
		inProgress = false;
		coinPackIndex = -1;
	}
	
	void wholeQuery( IncrossIAPAndroidManager.ItemAuth[] items)
	{
		Debug.Log( "Incross wholeQuery event");
	}
	
	void itemUseQuery( IncrossIAPAndroidManager.ItemUse item)
	{
		Debug.Log( "Incross itemUseQuery event");
	}
	
	void itemAuthInfo()
	{
		Debug.Log( "Incross itemAuthInfo event");
	}
	
	/// <summary>
	/// Any Incross error ends the in-flight purchase, so another one can be started.
	/// </summary>
	void error( int error1, int error2)
	{
		Debug.Log( "Incross ErrorEvent - [" + error1 + "," + error2 + "]" );
		
		inProgress = false;
		coinPackIndex = -1;
	}
	
	void dialogueErrorOK()
	{
		Debug.Log( "Incross DialogueErrorOKEvent" );
		
		inProgress = false;
		coinPackIndex = -1;
	}
	
	/// <summary>
	/// Clears purchase state and shows a localized cancellation notice.
	/// </summary>
	void dialoguePurchaseCancel()
	{
		Debug.Log( "Incross purchaseCancelledEvent" );
		EtceteraAndroid.hideProgressDialog();
		
		inProgress = false;
		coinPackIndex = -1;
		
		EtceteraAndroid.showAlert( I18n.GetI18nStringFromTag("TSTORE_CANCEL_TITLE"), I18n.GetI18nStringFromTag("TSTORE_CANCEL_BODY"), "ok" );
	}
	
#endregion // Incross IAP Events
	
#region Amazon IAP Events
	
	/// <summary>
	/// Only logs. The other Amazon data, user-id, SDK and purchase-update handlers likewise change
	/// no state.
	/// </summary>
	void amazonItemDataRequestFailed()
	{
		Debug.Log( "Amazon item data request failed" );
	}

	void amazonItemDataRequestFinished( List<string> unavailableSkus, List<AmazonItem> availableItems )
	{
		Debug.Log( "Amazon item data request finished. Num unavailable = [" + unavailableSkus.Count + "]. Num available items = [" + availableItems.Count + "]." );
	}

	void amazonGetUserIDResponse( string userID )
	{
		Debug.Log( "Amazon got user ID of [" + userID + "]." );
	}
	
	void amazonSDKAvailable( bool isTestUser )
	{
		Debug.Log( "Amazon SDK available - isTestUser = [" + isTestUser + "]." );
	}
	
	void amazonPurchaseFailedEvent()
	{
		Debug.Log( "Amazon Purchase Failed." );
		
		inProgress = false;
		coinPackIndex = -1;
	}
	
	/// <summary>
	/// Grants the in-flight pack. The receipt is only logged and is not matched against
	/// coinPackIndex.
	/// </summary>
	void amazonPurchaseSuccessful( AmazonReceipt receipt )
	{
		Debug.Log( "Amazon purchase successful! Receipt = [" + receipt + "]." );
		
		_coinsAvailable += coinPackCounts[coinPackIndex];
		PlayerPrefs.SetInt( coinsAvailable, _coinsAvailable );
		PlayerPrefs.Save();
		
		if( _coinLabel != null )
		{
			_coinLabel.Text = scrScoreKeeper.FormatScore( _coinsAvailable );
		}
		
		inProgress = false;
		coinPackIndex = -1;
	}
	
	void amazonPurchaseUpdatesRequestFailed()
	{
		Debug.Log( "Amazon purchase updates request failed." );
	}
	
	void amazonPurchaseUpdatesRequestSuccessful( List<string> revokedSkus, List<AmazonReceipt> receipts )
	{
		Debug.Log( "Amazon purchase updates request successful. Revoked SKUs = [" + revokedSkus.Count + "], receipts = [" + receipts.Count + "]." );
	}
	
#endregion // Amazon IAP Events
	
	
	/// <summary>
	/// Set by billingSupportedEvent and false until then, so Android market purchases show the
	/// "Market not reachable" alert until billing reports support.
	/// </summary>
	private bool billingSupported = false;
	/// <summary>
	/// Single-purchase gate shared by all three store paths. It is set when a store purchase starts
	/// and cleared by every result handler that handles a purchase outcome.
	/// </summary>
	private bool inProgress = false;
	
	/// <summary>
	/// Static, so one store choice applies to every instance. It defaults to AndroidMarketIAP.
	/// </summary>
	public static IAPType m_IAPType = IAPType.AndroidMarketIAP;
}
