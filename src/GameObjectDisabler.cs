/*
 * When enabled, checks the ticked options against the shop's IAP type and the build flags, and on
 * a match deactivates and/or destroys its own GameObject.
 */
using UnityEngine;

public class GameObjectDisabler : MonoBehaviour
{
	public bool m_ActivateOnGoogleMarket;
	public bool m_ActivateOnAmazonMarket;
	public bool m_ActivateOnIncrossMarket;
	
	public bool m_ActivateOnTHDLiteBuild;
	public bool m_ActivateOnStandardLiteBuild;
	public bool m_ActivateOnTHDFullBuild;
	public bool m_ActivateOnStandardFullBuild;
	
	public bool m_DisableObject = true;
	public bool m_DestroyObject = true;
	
	void OnEnable()
	{
		// The market checks are an else-if chain, so at most one of them fires; the build checks
		// below are separate ifs.
		if (m_ActivateOnGoogleMarket && scrShopFramework.m_IAPType == scrShopFramework.IAPType.AndroidMarketIAP)
		{
			DisableOrDestroyObject();
		}
		else if (m_ActivateOnAmazonMarket && scrShopFramework.m_IAPType == scrShopFramework.IAPType.AmazonIAP)
		{
			DisableOrDestroyObject();
		}
		else if (m_ActivateOnIncrossMarket && scrShopFramework.m_IAPType == scrShopFramework.IAPType.IncrossIAP)
		{
			DisableOrDestroyObject();
		}
		
		if (m_ActivateOnTHDLiteBuild && Util.IsTHDLite)
		{
			DisableOrDestroyObject();
		}
		if (m_ActivateOnStandardLiteBuild && Util.IsStandardLite)
		{
			DisableOrDestroyObject();
		}
		if (m_ActivateOnTHDFullBuild && Util.IsTHDFull)
		{
			DisableOrDestroyObject();
		}
		if (m_ActivateOnStandardFullBuild && Util.IsStandardFull)
		{
			DisableOrDestroyObject();
		}
	}
	
	private void DisableOrDestroyObject()
	{
		if (m_DisableObject)
		{
			// With both flags true (the default), the object is deactivated first and then
			// destroyed.
			this.gameObject.SetActiveRecursively( false );
		}
		if (m_DestroyObject)
		{
			Destroy( this.gameObject );
		}		
	}
}
