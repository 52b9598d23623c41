/*
 * Replaces a ParticleEmitter's particles with pooled mesh objects. Each LateUpdate copies every
 * live particle's position, size, colour and velocity onto the next pool mesh in round-robin
 * order, then empties the emitter. Each mesh's lifetime counts down with scrTimeKeeper's delta
 * time and the mesh is hidden at zero. When there are more particles than the pool holds, the
 * oldest meshes are reused.
 */
using UnityEngine;

public class scrMeshParticleRenderer : MonoBehaviour
{
	// Use this for initialization
	private void Start ()
	{
		sTK = FindObjectOfType(typeof(scrTimeKeeper)) as scrTimeKeeper;
		pe = GetComponent<ParticleEmitter>();
		
		string gpuName = SystemInfo.graphicsDeviceName;
		bool isTegra = gpuName.ToLower().Contains("tegra");
		int version = -1;
		
		if (PlayerPrefs.GetInt("tegraOverride",0) == 1)
			isTegra = true;
		if (PlayerPrefs.GetInt("nonTegraOverride",0) == 1)
			isTegra = false; 
		
		if (isTegra) 
		{
			// "2" is checked before "3", so a name holding both counts as version 2.
			if (gpuName.Contains("2")) 
			{
				version = 2;
			} else if (gpuName.Contains("3")) 
			{
				version = 3;
			}
		}
		
		// Later overrides win, so overrideTegra3 beats the other two.
		if (PlayerPrefs.GetInt("overrideNonTegra",0) == 1)
		{
			isTegra = false;
			version = 0;
		}
		if (PlayerPrefs.GetInt("overrideTegra2",0) == 1)
		{
			isTegra = true;
			version = 2;
		}
		if (PlayerPrefs.GetInt("overrideTegra3",0) == 1)
		{
			isTegra = true;
			version = 3;
		}

		// This reduces to Tegra with version 3 or above, which alone triples the pool; an
		// unmatched name leaves version at -1 and the pool unchanged.
		if (isTegra && !(isTegra && version < 3))
		{
			poolCount *= 3;	
		}
		
		meshes = new GameObject[poolCount];
		energies = new float[poolCount];
		for (int i = 0; i < poolCount; i++)
		{
			meshes[i] = Instantiate(mesh) as GameObject;
			meshes[i].SetActiveRecursively(false);
			meshes[i].transform.parent = transform;
			energies[i] = 0.0f;
		}
		idx = 0;
	}
	
	private void LateUpdate()
	{
		if (pe.particleCount > 0)
		{
			Particle[] ptcls = pe.particles;
			foreach(Particle ptcl in ptcls)
			{
				meshes[idx].SetActiveRecursively(true);
				
				meshes[idx].transform.position = ptcl.position;
				meshes[idx].transform.localScale = Vector3.one * ptcl.size;
				meshes[idx].renderer.material.color = ptcl.color;
				meshes[idx].rigidbody.angularVelocity = Random.onUnitSphere * ptcl.angularVelocity;
				meshes[idx].rigidbody.velocity = ptcl.velocity;
				
				// The lifetime restarts from the particle's full startEnergy, not its remaining
				// energy.
				energies[idx] = ptcl.startEnergy;
				
				idx++;
				if (idx >= poolCount)
					idx = 0;
			}
			
			pe.particles = null;
		}
		
		for (int i = 0; i < poolCount; i++)
		{
			if (energies[i] > 0.0f)
			{
				energies[i] -= sTK.f_deltaTime;
				if (energies[i] <= 0.0f)
				{
					meshes[i].SetActiveRecursively(false);
				}
			}
		}
	}
	
	public GameObject mesh;
	public int poolCount;
	
	protected ParticleEmitter pe;
	protected GameObject[] meshes;
	protected float[] energies;
	protected int idx;
	
	protected scrTimeKeeper sTK;
}
