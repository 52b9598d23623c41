using UnityEngine;

public class scrPostEffectsRemover : MonoBehaviour {

	void OnEnable() {
		
		// identify the Tegra capabilities
			
			// see if this is a Tegra GPU
			string gpu = SystemInfo.graphicsDeviceName;
			// Version comes from digits in the device name; a name with "2" counts as Tegra 2 even
			// when it also contains "3".
			bool tegra = gpu.ToLower().Contains( "tegra" );
			int tegraVersion = -1;
		
			// if it's a Tegra GPU, what version
		if( tegra ) {
			if( gpu.Contains ( "2" ) ) {
				tegraVersion = 2;
			} else if ( gpu.Contains ( "3" ) ) {
				tegraVersion = 3;
			}
		}
		
		// check if the current video card doesn't match a bug in PlayerPrefs
		if( PlayerPrefs.GetInt("overrideNonTegra", 0 ) == 1 ) {
			tegra = false;
			tegraVersion = 0;
		}
		
		// check if the current video card doesn't match a bug in PlayerPrefs
		if( PlayerPrefs.GetInt("overrideTegra2", 0 ) == 1 ) {
			tegra = true;
			tegraVersion = 2;
		}
		
		if( PlayerPrefs.GetInt("overrideTegra3", 0 ) == 1 ) {
			tegra = true;
			tegraVersion = 3;
		}

		// disable all post effects
		PostEffectsBase[] fx = GetComponents<PostEffectsBase>();
		if( fx != null ) {
			foreach( PostEffectsBase effect in fx) {
				effect.enabled = false;		
			}
		}
	}

}
