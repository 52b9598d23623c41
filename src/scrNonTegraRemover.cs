/*
 * On Start, decides from the graphics device name and stored override keys whether this GameObject
 * stays. Without removeForTegra2 it stays when isTegra holds. With removeForTegra2 it stays only
 * when isTegra3 also holds. Otherwise it is deactivated and destroyed.
 */
using UnityEngine;

public class scrNonTegraRemover : MonoBehaviour {	
	public bool	removeForTegra2;
	// Use this for initialization
	private void Start () {
		string gdName 						= SystemInfo.graphicsDeviceName;
		bool isTegra 						= gdName.ToLower().Contains("tegra");
		int currentGeneration				= -1;		// if current platform is not tegra, or gen 0, remove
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
		
		// Each key set here overrides the name check, and later keys override earlier ones.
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
		
		// True only with isTegra and a generation of 3 or more, so an unrecognised generation of
		// -1 does not count.
		bool isTegra3						= (isTegra && (!isTegra || currentGeneration >= 3));
		if(!removeForTegra2) {
			if(isTegra) {
				gameObject.SetActiveRecursively(true);
			} else {
				gameObject.SetActiveRecursively(false);
				Destroy(gameObject);
			}
		} else {
			if(isTegra3) {
				gameObject.SetActiveRecursively(true);
			} else {
				gameObject.SetActiveRecursively(false);
				Destroy(gameObject);
			}
		}
	}
	
	// Update is called once per frame
	private void Update () {
	}
}
