/*
 * Forwards a purchase of the coin pack at coinPackIndex to the shop framework found at Start.
 */
using UnityEngine;

public class scrShopBuyCoins : MonoBehaviour {
	public int 											coinPackIndex;
	protected scrShopFramework							shopFramework;
	
	// Use this for initialization
	private void Start() {
		shopFramework 							= FindObjectOfType(typeof(scrShopFramework)) as scrShopFramework;
	}
	
	private void BuyCoinPack() {
		shopFramework.BuyCoins(coinPackIndex);
	}		
}
