// Stand-in for the Unity engine: legacy animation. Clips have a name and a length; a playing state's time
// advances each frame by its speed and the state stops at the end unless its wrap mode loops. Nothing moves.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1 }

	public class AnimationClip : Object
	{
		public float length { get; private set; }
		public WrapMode wrapMode;
		public AnimationClip(string name, float length) { this.name = name; this.length = length; }
	}

	[Serializable]
	public sealed class AnimationState
	{
		public string name;
		public AnimationClip clip;
		public float speed = 1f, time;
		public bool enabled;
		public WrapMode wrapMode;
		public float length { get { return clip.length; } }
	}

	public class Animation : Behaviour
	{
		/// <summary>The default clip, played by Play().</summary>
		public AnimationClip clip;
		List<AnimationState> states = new List<AnimationState>();

		public AnimationState this[string name] { get { return states.Find(s => s.name == name); } }
		public void AddClip(AnimationClip clip, string newName)
		{
			AnimationState s = this[newName];
			if (s == null) states.Add(s = new AnimationState { name = newName });
			s.clip = clip;
			s.wrapMode = clip.wrapMode;
		}
		public bool isPlaying { get { return states.Exists(s => s.enabled); } }
		public bool Play()
		{
			if (clip == null) return false;
			if (!states.Exists(s => s.clip == clip)) AddClip(clip, clip.name);
			return Play(states.Find(s => s.clip == clip).name);
		}
		/// <summary>Plays the named state and stops the others.</summary>
		public bool Play(string name)
		{
			AnimationState st = this[name];
			if (st == null) { Debug.LogWarning("The animation state " + name + " could not be played because it couldn't be found!"); return false; }
			foreach (AnimationState s in states) if (s != st) { s.enabled = false; s.time = 0f; }
			st.enabled = true;
			return true;
		}
		internal void Advance(float dt)
		{
			foreach (AnimationState s in states)
			{
				if (!s.enabled) continue;
				s.time += dt * s.speed;
				bool once = s.wrapMode == WrapMode.Default || s.wrapMode == WrapMode.Once;
				if (once && (s.time >= s.length || s.time < 0f)) { s.enabled = false; s.time = 0f; }
			}
		}
	}
}
