using UnityEngine;

/// <summary>
/// Data holding an AudioClip with a tag and a priority.
/// </summary>
[System.Serializable]
public class ManagedAudioClip {

	public AudioClip audioClip;
	public string audioTag;
	public float priority;
	public bool compressed = true;

    public ManagedAudioClip()
    {
    }

    public ManagedAudioClip (AudioClip c, string t, int p){
		audioClip = c;
		audioTag = t;
		// Zero or negative priority is stored as 1.
		priority = p > 0 ? p : 1;
	}


}
