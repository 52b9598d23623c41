/*
 * Chooses which particle effect the manager uses: the replacement when the stored gore preference
 * is 0, otherwise the effect captured at Start, then reinitialises the manager.
 */
using UnityEngine;

public class scrGoreSwapper : MonoBehaviour 
{
	public scrParticleEffectManager pem;
	scrParticleEffect original;
	public scrParticleEffect replacement;
	// Use this for initialization
	void Start () 
	{
		original = pem.particle;
	}
	
	public void TestGore()
	{
		// With no stored preference, the value is 1, or 0 under the IncrossIAP shop type.
		int defaultGore = 1;
		if(scrShopFramework.m_IAPType == scrShopFramework.IAPType.IncrossIAP)
			defaultGore = 0;		
		if(PlayerPrefs.GetInt("toggleGore",defaultGore) == 0)
		{
			pem.particle = replacement;
			pem.Init();
		}
		else
		{
			pem.particle = original;
			pem.Init();			
		}
	}
}
