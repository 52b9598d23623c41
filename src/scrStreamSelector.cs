/*
 * Chooses the stream's water and particle quality when enabled. With overrideHW set, the ogl2 flag
 * decides; otherwise iOS generation and GPU name decide, and ogl2 is overwritten with the result.
 * Low quality stops the emitters and puts the waters in reflective mode. ReduceReflections and
 * NormalReflections switch the ogl2stream waters between a layer-14-only mask and the mask saved
 * on first enable, acting only in high quality.
 */
using UnityEngine;

public class scrStreamSelector : MonoBehaviour {
    public GameObject[] ogl2stream;
    public GameObject[] ogl1stream;
    public GameObject[] streamFroth;

    public bool overrideHW;
    public bool ogl2 = true;

    public Water[] waters;
    public ParticleEmitter[] particles;

    protected LayerMask lmWater;

	// Use this for initialization
	void OnEnable () {
        if(ogl2stream[0] != null && lmWater.value == 0)
        {
            Water w = ogl2stream[0].GetComponent("Water") as Water;
            // Keeps the water's original reflection mask, read on the first enable only, so
            // NormalReflections can restore it later.
            lmWater = w.m_ReflectLayers;
        }
        if (overrideHW)
        {
            foreach (ParticleEmitter pe in particles)
            {
                pe.emit = ogl2;
            }
            foreach (Water water in waters)
            {
                if (!ogl2)
                {
                    water.m_WaterMode = Water.WaterMode.Reflective;
                }
            }
        }
        else
        {
            // Any of these listed iOS generations counts as low-end before the GPU test.
            bool lowEndDevice = iPhoneSettings.generation == iPhoneGeneration.iPad1Gen ||
                iPhoneSettings.generation == iPhoneGeneration.iPhone4 ||
                iPhoneSettings.generation == iPhoneGeneration.iPodTouch4Gen ||
                iPhoneSettings.generation == iPhoneGeneration.iPhone3GS ||
                iPhoneSettings.generation == iPhoneGeneration.iPodTouch3Gen;
            
            string gpu = SystemInfo.graphicsDeviceName;
            bool tegra = gpu.ToLower().Contains("tegra");
            int tegraVersion = -1;
            if (tegra)
            {
                // Digits are checked in this order, so a name containing both 2 and 3 gives
                // version 2. A Tegra name with neither digit leaves -1, which counts as below 3.
                if (gpu.Contains("2"))
                    tegraVersion = 2;
                else if (gpu.Contains("3"))
                    tegraVersion = 3;
            }

            // Any GPU name without tegra also counts as low-end, as does Nv3DVChecker reporting
            // enabled.
            if (!tegra || (tegra && tegraVersion < 3 || Nv3DVChecker.isEnabled()))
            {
                lowEndDevice = true;
            }
            
            foreach (ParticleEmitter pe in particles)
            {
                pe.emit = !lowEndDevice;
            }
            foreach (Water water in waters)
            {
                if (lowEndDevice)
                {
                    water.m_WaterMode = Water.WaterMode.Reflective;
                }
            }
            
            // Stored so the reflection methods act only in high quality.
            ogl2 = !lowEndDevice;
        }
	}

    public void ReduceReflections()
    {
        if(ogl2)
        {
            foreach (GameObject o in ogl2stream)
            {
                Water w = (o.GetComponent("Water") as Water);
                w.m_ReflectLayers = (LayerMask)(1<<14);
            }
        }
    }

    public void NormalReflections()
    {
        if (ogl2)
        {
            foreach (GameObject o in ogl2stream)
            {
                Water w = (o.GetComponent("Water") as Water);
                w.m_ReflectLayers = lmWater;
            }
        }
    }
}
