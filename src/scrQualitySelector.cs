/*
 * Picks a quality level once at start from one of the inspector-set QualityLevel fields: on iOS by
 * device generation, on Android by GPU name, and elsewhere by PlayerPrefs override flags. On the
 * lower tiers, when removeTerrainMask is set, it swaps the two-decal terrain shader for the
 * one-decal shader on renderers under the World object; that swap and the GPU-name parsing are
 * repeated inline in each branch that uses them.
 */
using UnityEngine;

public class scrQualitySelector : MonoBehaviour {
	
	//----------------------------------
	// class members
	//----------------------------------
	
	// qualitys
	public QualityLevel iPhone3G;
	public QualityLevel iPhone3GS;
	public QualityLevel iPhone4;
	public QualityLevel iPad1;
	public QualityLevel iPad2;
	public QualityLevel Android;
	public QualityLevel Desktop;
	
	public bool removeTerrainMask;
	
	//----------------------------------
	// methods
	//----------------------------------
	
	// Use this for initialization
	void Start () {
		if( Application.platform == RuntimePlatform.IPhonePlayer ) {
			// Unknown generations get the iPad 2 level; any generation not named in these branches
			// leaves the quality level unchanged.
			if( iPhoneSettings.generation == iPhoneGeneration.iPad2Gen || iPhoneSettings.generation == iPhoneGeneration.Unknown ) {
				QualitySettings.currentLevel = iPad2;				
			} else if( iPhoneSettings.generation == iPhoneGeneration.iPad1Gen ) {
				QualitySettings.currentLevel = iPad1;
				
				if( removeTerrainMask ) {
					GameObject world = GameObject.Find( "World" );
					Shader terrainSplat = Shader.Find("Mobile/Terrain Lightmapped 2 Decals");
					Shader terrainSingle = Shader.Find("Mobile/Terrain Lightmapped 1 Decal");
					Renderer[] renderers = world.GetComponentsInChildren<Renderer>();
					foreach( Renderer r in renderers ) {		
						// replace any terrains with a single splat 
						if( r.sharedMaterial.shader == terrainSplat ) {
							// Writing sharedMaterial changes the shared material itself, so every
							// object using that material gets the one-decal shader.
							r.sharedMaterial.shader = terrainSingle;
						}
					}
				}
			} else if( iPhoneSettings.generation == iPhoneGeneration.iPodTouch2Gen || iPhoneSettings.generation == iPhoneGeneration.iPhone3G ) {
				QualitySettings.currentLevel = iPhone3G;				
			} else if( iPhoneSettings.generation == iPhoneGeneration.iPodTouch3Gen || iPhoneSettings.generation == iPhoneGeneration.iPhone3GS ) {
				QualitySettings.currentLevel = iPhone3GS;
			} else if( iPhoneSettings.generation == iPhoneGeneration.iPodTouch4Gen || iPhoneSettings.generation == iPhoneGeneration.iPhone4 ) {
				QualitySettings.currentLevel = iPhone4;
			}
		} else if ( Application.platform == RuntimePlatform.Android ) {
			string gpu = SystemInfo.graphicsDeviceName;
			// The word test ignores case, but the version test looks for a '2' anywhere in the raw
			// name before a '3'; a Tegra name with neither digit keeps version -1.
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

			// use iphone if it's a budget device or a Tegra 2
			if( !tegra || ( tegra && tegraVersion < 3 ) ) {
				QualitySettings.currentLevel = iPhone3GS;
				
				if( removeTerrainMask ) {
					GameObject world = GameObject.Find( "World" );
					Shader terrainSplat = Shader.Find("Mobile/Terrain Lightmapped 2 Decals");
					Shader terrainSingle = Shader.Find("Mobile/Terrain Lightmapped 1 Decal");
					Renderer[] renderers = world.GetComponentsInChildren<Renderer>();
					foreach( Renderer r in renderers ) {		
						// replace any terrains with a single splat 
						if( r.sharedMaterial.shader == terrainSplat ) {
							r.sharedMaterial.shader = terrainSingle;
						}
					}
				}

			} else if( Nv3DVChecker.isEnabled() ) {
				// fall back to iPhone 3GS
				QualitySettings.currentLevel = iPhone3GS;
			} else {
				// iPad 2 settings
				QualitySettings.currentLevel = iPad2;
			}
		} else {
			
			// check if the current video card doesn't match a bug in PlayerPrefs
			if( PlayerPrefs.GetInt("overrideNonTegra", 0 ) == 1 ) {

				// The flags are read in order overrideNonTegra, overrideTegra2, overrideTegra3,
				// and the first equal to 1 decides; with none set, Desktop is used.
				QualitySettings.currentLevel = iPhone3GS;
				
				if( removeTerrainMask ) {
					GameObject world = GameObject.Find( "World" );
					Shader terrainSplat = Shader.Find("Mobile/Terrain Lightmapped 2 Decals");
					Shader terrainSingle = Shader.Find("Mobile/Terrain Lightmapped 1 Decal");
					Renderer[] renderers = world.GetComponentsInChildren<Renderer>();
					foreach( Renderer r in renderers ) {		
						// replace any terrains with a single splat 
						if( r.sharedMaterial.shader == terrainSplat ) {
							r.sharedMaterial.shader = terrainSingle;
						}
					}
				}
		
			} else if ( PlayerPrefs.GetInt("overrideTegra2", 0 ) == 1 ) {

				QualitySettings.currentLevel = iPhone3GS;
				
				if( removeTerrainMask ) {
					GameObject world = GameObject.Find( "World" );
					Shader terrainSplat = Shader.Find("Mobile/Terrain Lightmapped 2 Decals");
					Shader terrainSingle = Shader.Find("Mobile/Terrain Lightmapped 1 Decal");
					Renderer[] renderers = world.GetComponentsInChildren<Renderer>();
					foreach( Renderer r in renderers ) {		
						// replace any terrains with a single splat 
						if( r.sharedMaterial.shader == terrainSplat ) {
							r.sharedMaterial.shader = terrainSingle;
						}
					}
				}
				
			} else if ( PlayerPrefs.GetInt("overrideTegra3", 0 ) == 1 ) {

				// Gives the same level as an Android Tegra 3 when Nv3DVChecker is not enabled,
				// with no shader swap.
				QualitySettings.currentLevel = iPad2;
				
			} else {
				QualitySettings.currentLevel = Desktop;
			}
		}
	}
}
