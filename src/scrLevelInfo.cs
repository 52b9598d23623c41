/*
 * Per-level data for the level select screen; setting bExclamationMark, iGoldMonsterBits or
 * iGoldIcecreams stores the value and at once shows or hides the matching sprites, so callers only
 * assign values.
 */
using UnityEngine;

public class scrLevelInfo : MonoBehaviour
{
	public bool bExclamationMark {
		get
		{
			return b_exclamationMark;
		}
		set
		{
			b_exclamationMark = value;
			exclamationMark.SetActiveRecursively(value);
		}
	}
	
	public int iGoldMonsterBits {
		get
		{
			return i_goldMonsterBits;
		}			
		set
		{
			i_goldMonsterBits = value;
			// The gold monster shows only when all four low bits are set (15); 7 keeps it hidden.
			goldMonster.Hide(i_goldMonsterBits != 15);
		}
	}
	
	public int iGoldIcecreams {
		get
		{
			return i_goldIcecreams;
		}
		set
		{
			i_goldIcecreams = value;
			// Icecream i shows when the count exceeds i, so 2 shows the first two.
			goldIcecreams[0].Hide(i_goldIcecreams < 1);
			goldIcecreams[1].Hide(i_goldIcecreams < 2);
			goldIcecreams[2].Hide(i_goldIcecreams < 3);
		}
	}
	
	public PackedSprite[] goldIcecreams;
	public PackedSprite goldMonster;
	
	public string levelName;
	public string difficulty;
	
	public int levelIndex;
	public Color titleColour;
	public PackedSprite miniMap;
	public Material windowMaterial;
	public Material windowOutlineMaterial;
	public PackedSprite windowGoldMonster;
	
	public GameObject exclamationMark;
	private bool b_exclamationMark;
	private int i_goldMonsterBits;
	private int i_goldIcecreams;
}
