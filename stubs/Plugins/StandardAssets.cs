// Stand-in for the Unity Standard Assets scripts the game names: Water (with the project's extra SimpleWater
// mode) and the image-effect base PostEffectsBase. Both only hold their settings; nothing is drawn.
using UnityEngine;

public class Water : MonoBehaviour
{
	public enum WaterMode { Simple, Reflective, Refractive, SimpleWater }

	public WaterMode m_WaterMode = WaterMode.Refractive;
	public LayerMask m_ReflectLayers = -1;
}

public class PostEffectsBase : MonoBehaviour { }
