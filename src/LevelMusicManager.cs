using UnityEngine;

// the music player: the clip tagged TAG_MENU is the menu music, the others are the ambient tracks in order
public class LevelMusicManager : MonoBehaviour
{
	public static string TAG_MENU = "menu";
	
	public ManagedAudioClip[] clips;
	public float fadeTime = 1.0f;
	public float pitch = 1.0f;
	public float volume = 1.0f;
	public bool fadingOut;
	
	private ManagedAudioClip current;
	private float fade = 1.0f;
	
	public string audioTag
	{
		get { return current != null ? current.audioTag : null; }
	}
	
	public ManagedAudioClip PlayMenuMusic()
	{
		foreach(ManagedAudioClip c in clips)
		{
			if(c.audioTag == TAG_MENU)
			{
				return Play(c);
			}
		}
		return null;
	}
	
	public void PlayAmbientSound(int index)
	{
		foreach(ManagedAudioClip c in clips)
		{
			if(c.audioTag != TAG_MENU && index-- == 0)
			{
				Play(c);
				return;
			}
		}
	}
	
	// fades the playing clip out over fadeTime
	public void Stop()
	{
		fadingOut = current != null;
	}
	
	private ManagedAudioClip Play(ManagedAudioClip c)
	{
		current = c;
		fadingOut = false;
		fade = 1.0f;
		return c;
	}
	
	void Update()
	{
		if(fadingOut)
		{
			fade -= Time.deltaTime / fadeTime;
			if(fade <= 0f)
			{
				current = null;
				fadingOut = false;
			}
		}
	}
}
