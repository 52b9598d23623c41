/*
 * Shows one randomly chosen lightning object at a time when isTegra holds, driving the cycle from
 * a countdown fed by the time keeper's delta. Start finds the time keeper and runs InitLightning,
 * which works out the device flags from the graphics device name and stored overrides. After that,
 * Update runs UpdateLightning every frame. When isTegra is false or the array is empty, the
 * lightning objects are left as they are.
 */
using UnityEngine;

public class scrLightningController : MonoBehaviour {
	public GameObject[]							lightning;
	public float								baseSpawnTime		= 1;
	
	private scrTimeKeeper						sTK;
	protected float								lightningSpawnTicker;
	protected bool								isTegra;
	protected bool								isTegra3;
	
	private void InitLightning() {
		string gdName 						= SystemInfo.graphicsDeviceName;
		isTegra 							= gdName.ToLower().Contains("tegra");
		int currentGeneration				= -1;
		if(PlayerPrefs.GetInt("tegraOverride", 0) == 1) {
			isTegra 						= true;
		}
		if(PlayerPrefs.GetInt("nonTegraOverride", 0) == 1) {
			isTegra 						= false;
		}		

		if(isTegra) {
			if(gdName.Contains("2")) {
				currentGeneration 			= 2;	
			} else if(gdName.Contains("3")) {
				currentGeneration 			= 3;
			}	
		}
		
		// These keys are read after the name check, so any one that is set replaces its result,
		// and a later key wins over an earlier one.
		if(PlayerPrefs.GetInt("overrideNonTegra", 0) == 1) {
			isTegra 						= false;
			currentGeneration				= 0;
		}
		if(PlayerPrefs.GetInt("overrideTegra2", 0) == 1) {
			isTegra 						= true;
			currentGeneration				= 2;
		}
		if(PlayerPrefs.GetInt("overrideTegra3", 0) == 1) {
			isTegra 						= true;
			currentGeneration				= 3;
		}		
		
		isTegra3							= (isTegra && (!isTegra || currentGeneration >= 3));		
		
		if(isTegra && lightning.Length > 0) {				
			foreach(GameObject go in lightning) {
				go.SetActiveRecursively(false);
			}	
			// Starts with all bolts hidden and a random wait of up to baseSpawnTime seconds.
			lightningSpawnTicker 			= 0 + Random.value * baseSpawnTime;
		} else {
			lightningSpawnTicker 			= 0;	
		}
	}
	
	private void UpdateLightning() {
		if(isTegra && lightning.Length > 0) {
			lightningSpawnTicker -= sTK.f_deltaTime;
			// Ticker phases: above zero it counts down; just below zero one bolt is shown and the
			// ticker jumps to -5; below -10, five seconds later, all bolts are hidden and a new
			// wait is drawn.
			if(lightningSpawnTicker < 0 && lightningSpawnTicker > -5) {
				// The factor 0.9999 keeps the index below Length when Random.value is 1.
				int index 					= Mathf.FloorToInt(Random.value * (lightning.Length * 0.9999f));
				lightning[index].SetActiveRecursively(true);	
				lightningSpawnTicker 		= -5;
			} else if (lightningSpawnTicker < -10) {
				foreach(GameObject go in lightning) {
					go.SetActiveRecursively(false);
				}				
				lightningSpawnTicker 		= 0 + Random.value * baseSpawnTime;
			}
		}
	}
	
	// Use this for initialization
	private void Start () {
		sTK 								= FindObjectOfType(typeof(scrTimeKeeper)) as scrTimeKeeper;
		InitLightning();
	}
	
	// Update is called once per frame
	void Update () {			
		UpdateLightning();
	}
}
