// Stand-in for the Unity engine: audio. Nothing is heard; a source holds its settings, whether it plays, and
// records the clips given to PlayOneShot.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AudioClip : Object { }

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool mute;
		public bool isPlaying { get; private set; }
		/// <summary>Every clip given to PlayOneShot, in order.</summary>
		public readonly List<AudioClip> oneShots = new List<AudioClip>();
		public void Play() { isPlaying = clip != null; }
		public void Stop() { isPlaying = false; }
		public void PlayOneShot(AudioClip c) { PlayOneShot(c, 1f); }
		public void PlayOneShot(AudioClip c, float volumeScale) { if (c != null) oneShots.Add(c); }
	}
}
