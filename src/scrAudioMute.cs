/*
 * Plays indexed sound effects through a round-robin pool of audio sources plus one separate
 * special source. Each clip's own volume is scaled by a master volume, and both master volume and
 * mute state are read from preferences.
 */
using UnityEngine;
using System.Collections;

public class scrAudioMute : MonoBehaviour
{
	public AudioSource[] sources;
	public AudioClip[] clips;
	public float[] volumes;
	public AudioSource special;
	
	public float masterVolume;
	
	protected scrTimeKeeper sTK;
	
	protected int slot;
	protected bool muted;
	 
 	void Awake () 
	{
		masterVolume = PlayerPrefs.GetFloat("volumeSfx", 0.5f);
		if(special != null){
			special.volume = masterVolume;
		}
		
		sTK = FindObjectOfType(typeof(scrTimeKeeper)) as scrTimeKeeper;
	}
	 
	// Use this for initialization
	void Start ()
	{
		slot = 0;
		bool sfxMuted = PlayerPrefs.GetInt("sfxMute", 0) == 1;
		
		foreach(AudioSource source in sources){
			source.mute = sfxMuted;
		}
		if(special != null){
			special.mute = sfxMuted;
		}
	}
	
	/// <summary>
	/// clips and volumes share one index. The pool slot advances after each play, so with three
	/// sources successive calls use slots 0, 1, 2, 0.
	/// </summary>
	public void PlaySFX(int index){
		if(!muted){
			sources[slot].Stop();
			sources[slot].volume = volumes[index] * masterVolume;
			sources[slot].PlayOneShot(clips[index]);
			slot = (slot + 1)%(sources.Length);
		}
	}
	
	public void PlaySpecial(int index){
		if(!muted && special != null){
			special.Stop();
			special.volume = volumes[index] * masterVolume;
			special.PlayOneShot(clips[index]);
		}
	}
	
	public void SetMasterVolume(float vol){ 
		
		if(special != null){
			// Rescales the special source by the ratio of new to old master volume; when the old
			// master is zero, it takes the new value directly.
			special.volume = masterVolume > 0 ? special.volume * vol / masterVolume : vol;
		}
		
		masterVolume = vol;
	}
	
	public void PlaySFXDelayed(int index, float waitTime){
		StartCoroutine(DelayedSFX(index, waitTime));
	}
	
	private IEnumerator DelayedSFX(int index, float waitTime)
	{
		yield return new WaitForSeconds(waitTime);
		// A delayed effect is dropped if the game has ended while it waited.
		if(!sTK.b_gameOver) PlaySFX(index);
	}
}
