// Stand-in for the Unity engine: the component shortcuts of GameObject and Component (rigidbody, collider, ...),
// GameObject.CreatePrimitive, and the engine's per-step work for physics, animation, particles and visibility.

namespace UnityEngine
{
	public sealed partial class GameObject
	{
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }

		/// <summary>A named object with a renderer and the primitive's collider (no mesh).</summary>
		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			go.AddComponent<MeshRenderer>();
			// Every primitive type gets a SphereCollider here and no MeshFilter. Unity gives a
			// cube a BoxCollider, a capsule a CapsuleCollider and a plane a MeshCollider, and it
			// adds a MeshFilter with the mesh.
			go.AddComponent<SphereCollider>();
			return go;
		}
	}

	public partial class Component
	{
		public Rigidbody rigidbody { get { return go.rigidbody; } }
		public Collider collider { get { return go.collider; } }
		public Renderer renderer { get { return go.renderer; } }
		public Camera camera { get { return go.camera; } }
		public Animation animation { get { return go.animation; } }
	}
}

namespace UnityEngine.Simulation
{
	public static partial class Engine
	{
		static partial void PhysicsStep(float dt) { Physics.Step(dt); }

		static partial void AfterFrame()
		{
			foreach (GameObject go in Objects())
				if (go.activeSelf)
					foreach (Component c in go.components.ToArray())
					{
						if (c is Animation && ((Animation)c).enabled) ((Animation)c).Advance(Time.deltaTime);
						if (c is ParticleEmitter && ((ParticleEmitter)c).enabled) ((ParticleEmitter)c).Advance(Time.deltaTime);
					}
			Camera.UpdateVisibility();
		}

		static partial void ResetModules()
		{
			Physics.Reset();
			Shader.Reset();
			Resources.assets.Clear();
			QualitySettings.currentLevel = QualityLevel.Good;
			RenderSettings.skybox = null;
		}
	}
}
