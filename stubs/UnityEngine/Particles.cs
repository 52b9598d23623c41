// Stand-in for the Unity engine: the legacy particle emitter. It keeps its particle list: Emit adds particles at
// the emitter, emit keeps adding minEmission..maxEmission a second, and each particle lives for its energy.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Particle
	{
		public Vector3 position, velocity;
		public float energy, startEnergy, size, angularVelocity;
		public Color color;
	}

	public class ParticleEmitter : Behaviour
	{
		public bool emit = true;
		public float minEmission = 50f, maxEmission = 50f, minEnergy = 3f, maxEnergy = 3f, minSize = 0.1f, maxSize = 0.1f;
		[NonSerialized] List<Particle> list = new List<Particle>();
		[NonSerialized] float owed;

		public int particleCount { get { return list.Count; } }
		/// <summary>A copy of the live particles; setting replaces them (null clears).</summary>
		public Particle[] particles
		{
			get { return list.ToArray(); }
			set { list = value == null ? new List<Particle>() : new List<Particle>(value); }
		}
		static float Pick(float a, float b) { return a == b ? a : Random.Range(a, b); }
		public void Emit() { Emit(Mathf.RoundToInt(Pick(minEmission, maxEmission))); }
		public void Emit(int count)
		{
			for (int i = 0; i < count; i++)
			{
				float e = Pick(minEnergy, maxEnergy);
				list.Add(new Particle { position = transform.position, energy = e, startEnergy = e, size = Pick(minSize, maxSize), color = Color.white });
			}
		}
		internal void Advance(float dt)
		{
			for (int i = list.Count - 1; i >= 0; i--)
			{
				Particle p = list[i];
				p.energy -= dt;
				p.position += p.velocity * dt;
				if (p.energy <= 0f) list.RemoveAt(i); else list[i] = p;
			}
			if (!emit) return;
			owed += Pick(minEmission, maxEmission) * dt;
			int n = (int)owed;
			owed -= n;
			Emit(n);
		}
	}
}
