/*
 * Replaces the materials at the slot indices in swapThisMaterialIndex on this object's
 * MeshRenderer with one material when Swap is called; nothing happens without a renderer.
 */
using UnityEngine;

public class scrGoldWeaponMaterialSwapper : MonoBehaviour 
{
	public int[] swapThisMaterialIndex;
	public Material toThisMaterial;
	
	void Start () 
	{
		
	}
	
	public void Swap()
	{
		MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
		if(meshRenderer != null)
		{
			Material[] mats = meshRenderer.materials;
			foreach(int i in swapThisMaterialIndex)
				mats[i] = toThisMaterial;
			meshRenderer.materials = mats;
		}
	}
}
