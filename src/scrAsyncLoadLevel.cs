/*
 * Starts an asynchronous scene load as soon as the object starts, either additive or replacing,
 * and logs a message when it finishes.
 */
using System.Collections;
using UnityEngine;
 
public class scrAsyncLoadLevel : MonoBehaviour
{
	public bool additive;
    public int levelIndex;
    public string levelName = string.Empty;
 
    private IEnumerator Start()
    {
 		AsyncOperation async;
		
		if(additive)
		{
	        // An empty levelName means the scene is loaded by levelIndex; any other name takes
	        // precedence over the index.
	        if(levelName == string.Empty)
	        {
	            async = Application.LoadLevelAdditiveAsync(levelIndex);
	        }
	        else
	        {
	            async = Application.LoadLevelAdditiveAsync(levelName);
	        }
		}
		else
		{
	        if(levelName == string.Empty)
	        {
	            async = Application.LoadLevelAsync(levelIndex);
	        }
	        else
	        {
	            async = Application.LoadLevelAsync(levelName);
	        }
		}
        yield return async;
        Debug.Log("Loading complete");
    }
}
