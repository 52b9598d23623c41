/*
 * Keeps a pool of clones of one scrParticleEffect prefab and hands them out in round-robin order.
 * Start reads the graphics device name and PlayerPrefs switches to set a flag that quadruples
 * emission on every pooled emitter, then builds the pool. GetFreeEffect resets and reactivates the
 * next slot whether or not it is still playing, so with poolSize 4 the fifth request reuses the
 * first.
 */
using UnityEngine;

public class scrParticleEffectManager : MonoBehaviour {

	public scrParticleEffect[] particlePool;
	public scrParticleEffect particle;
	public bool buildPool=true;
	public int poolSize=0;
	protected int idx=0;
	protected bool isTegra3=false;

	void Start () {
		string graphicsName=SystemInfo.graphicsDeviceName;
		// Case-insensitive match on the device name.
		bool isTegra=graphicsName.ToLower().Contains("tegra");
		int tegraGen=-1;
		if(PlayerPrefs.GetInt("tegraOverride", 0)==1)
			isTegra=true;
		if(PlayerPrefs.GetInt("nonTegraOverride", 0)==1)
			isTegra=false;
		if(isTegra){
			//2 or 3?
			if(graphicsName.Contains("2")){
				tegraGen=2;
			}else if(graphicsName.Contains("3")){
				tegraGen=3;
			}
		}
		// These three keys are applied in order, so a later one set to 1 wins: the first and third
		// both set give generation 3.
		if(PlayerPrefs.GetInt("overrideNonTegra", 0)==1){
			isTegra=false;
			tegraGen=0;
		}
		if(PlayerPrefs.GetInt("overrideTegra2", 0)==1){
			isTegra=true;
			tegraGen=2;
		}
		if(PlayerPrefs.GetInt("overrideTegra3", 0)==1){
			isTegra=true;
			tegraGen=3;
		}
		isTegra3=(isTegra && (!isTegra || isTegra && tegraGen>=3));
		Init();
	}
	
	public void Init(){
		if(buildPool){
			// Old pool objects are destroyed before rebuilding; with buildPool false the assigned
			// array is kept as is.
			if(particlePool!=null)
			foreach(scrParticleEffect spe in particlePool){
				Destroy(spe.gameObject);
			}
			particlePool = new scrParticleEffect[poolSize];
			for(int i=0; i<poolSize; i++){
				particlePool[i] = Instantiate(particle) as scrParticleEffect;
				particlePool[i].transform.parent=transform;
				if(isTegra3){
					// Passing true includes emitters on inactive children.
					ParticleEmitter[] pe = particlePool[i].GetComponentsInChildren<ParticleEmitter>(true);
					foreach(ParticleEmitter p in pe){
						p.minEmission*=4.0f;
						p.maxEmission*=4.0f;
					}
				}
			}
		}
		DeactivateAll();
	}
	
	public void DeactivateAll(){
		foreach (scrParticleEffect spe in particlePool){
			spe.Init();
			spe.gameObject.SetActiveRecursively(false);
		}
		idx = 0;
	}
	
	/// <summary>
	/// The index wraps to 0 after the last slot.
	/// </summary>
	public scrParticleEffect GetFreeEffect(){
		scrParticleEffect spe = particlePool[idx];
		spe.Init();
		spe.gameObject.SetActiveRecursively(true);
		idx++;
		if(idx>=particlePool.Length){
			idx=0;
		}
		return spe;
	}
}
