/*
 * Shows one hint of the array at a time. Each enable advances to the next hint and wraps to the
 * start, so the first enable shows index 1.
 */
using UnityEngine;

public class scrHintRotator : MonoBehaviour 
{

	public SpriteText[] englishHints;
	private int index = 0;
	private int indexOld = -1;
	
	private void OnEnable()
	{
		index = (index + 1) % englishHints.Length;
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Updates the display only when the index has changed since the last display.
		if(index != indexOld)
		{
			foreach(SpriteText hint in englishHints)
				hint.gameObject.SetActiveRecursively(false);
			englishHints[index].gameObject.SetActiveRecursively(true);
			indexOld = index;
		}
	}
}
