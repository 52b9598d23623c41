// Stand-in for the Android store plug-ins (Google in-app billing, Incross, Amazon in-app purchasing) and
// PocketChange. Billing answers unpaid: a purchase request is only recorded; nothing completes it by itself.
// A success event comes only from a test's own call of the manager's Raise… method, for a requested product.
using System;
using System.Collections.Generic;
using UnityEngine;

static class Billing
{
	static readonly List<string> requested = new List<string>();

	internal static void Request(string store, string sku)
	{
		requested.Add(sku);
		Debug.Log(store + ": purchase of " + sku + " requested");
	}

	/// <summary>Takes one open request for sku; false when none is open.</summary>
	internal static bool Complete(string sku) { return requested.Remove(sku); }
}

public static class IABAndroid
{
	/// <summary>Connects to the market, which answers that billing is supported.</summary>
	public static void init(string publicKey) { IABAndroidManager.Supported(); }
	public static void purchaseProduct(string productId) { Billing.Request("Google Play", productId); }
}

public static class IABAndroidManager
{
	public static event Action<bool> billingSupportedEvent;
	public static event Action<string> purchaseSucceededEvent, purchaseCancelledEvent, purchaseRefundedEvent, purchaseFailedEvent;
	public static event Action transactionsRestoredEvent;
	public static event Action<string> transactionRestoreFailedEvent;

	internal static void Supported() { if (billingSupportedEvent != null) billingSupportedEvent(true); }

	/// <summary>For tests: the market reports a paid purchase of a requested product.</summary>
	public static bool RaisePurchaseSucceeded(string productId)
	{
		if (!Billing.Complete(productId)) return false;
		if (purchaseSucceededEvent != null) purchaseSucceededEvent(productId);
		return true;
	}
}

public static class IncrossIAPAndroid
{
	public static void init() { }
	public static void purchaseProduct(string productId) { Billing.Request("Incross", productId); }
}

public static class IncrossIAPAndroidManager
{
	public class ItemAuth { }
	public class ItemUse { }

	public static event Action onItemQueryCompleteEvent, onItemPurchaseCompleteEvent, onItemAuthInfoEvent, onDlgErrorEvent, onDlgPurchaseCancelEvent;
	public static event Action<ItemAuth[]> onWholeQueryEvent;
	public static event Action<ItemUse> onItemUseQueryEvent;
	public static event Action<int, int> onErrorEvent;
}

public class AmazonItem { }

public class AmazonReceipt
{
	public string sku, purchaseToken;
	public override string ToString() { return sku + " " + purchaseToken; }
}

public static class AmazonIAP
{
	public static void initiateItemDataRequest(string[] skus) { Debug.Log("Amazon: item data requested for " + skus.Length + " items"); }
	public static void initiatePurchaseRequest(string sku) { Billing.Request("Amazon", sku); }
}

public static class AmazonIAPManager
{
	public static event Action itemDataRequestFailedEvent, purchaseFailedEvent, purchaseUpdatesRequestFailedEvent;
	public static event Action<List<string>, List<AmazonItem>> itemDataRequestFinishedEvent;
	public static event Action<string> onGetUserIdResponseEvent;
	public static event Action<bool> onSdkAvailableEvent;
	public static event Action<AmazonReceipt> purchaseSuccessfulEvent;
	public static event Action<List<string>, List<AmazonReceipt>> purchaseUpdatesRequestSuccessfulEvent;
}

public static class PocketChangeAndroid
{
	/// <summary>Shows a pending reward notice; no reward is ever granted here.</summary>
	public static void DisplayReward() { }
	public static void OpenShop() { Debug.Log("PocketChange shop opened"); }
}
