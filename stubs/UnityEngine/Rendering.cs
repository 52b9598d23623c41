// Stand-in for the Unity engine: cameras and rendering. The camera's projection is real (from its transform,
// field of view and the screen size; pixels from the bottom left) and decides OnBecameVisible/Invisible;
// renderers, materials, shaders, textures, line renderers and the quality and render settings only hold values.
using System;
using System.Collections.Generic;
using UnityEngine.Simulation;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f;
		public int cullingMask = -1;

		float Tan { get { return Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }
		float Aspect { get { return (float)Screen.width / Screen.height; } }
		// camera-space direction through a screen point, with z = 1
		Vector3 Through(Vector3 p) { return new Vector3((2f * p.x / Screen.width - 1f) * Tan * Aspect, (2f * p.y / Screen.height - 1f) * Tan, 1f); }

		/// <summary>p.z is the distance in front of the camera.</summary>
		public Vector3 ScreenToWorldPoint(Vector3 p) { return transform.position + transform.rotation * (Through(p) * p.z); }
		public Ray ScreenPointToRay(Vector3 p)
		{
			Vector3 d = transform.rotation * Through(p);
			return new Ray(transform.position + d * nearClipPlane, d);
		}
		public Ray ViewportPointToRay(Vector3 p) { return ScreenPointToRay(new Vector3(p.x * Screen.width, p.y * Screen.height, p.z)); }
		/// <summary>z is the distance in front of the camera (negative behind it).</summary>
		public Vector3 WorldToScreenPoint(Vector3 w)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (w - transform.position);
			float z = Mathf.Abs(l.z) < 1e-6f ? 1e-6f : l.z;
			return new Vector3((l.x / (z * Tan * Aspect) + 1f) * 0.5f * Screen.width, (l.y / (z * Tan) + 1f) * 0.5f * Screen.height, l.z);
		}

		bool Sees(Renderer r)
		{
			if ((cullingMask & (1 << r.gameObject.layer)) == 0) return false;
			Vector3 p = WorldToScreenPoint(r.transform.position);
			if (p.z < nearClipPlane || p.z > farClipPlane) return false;
			float m = r.transform.lossyScale.magnitude * 0.5f / (p.z * Tan) * Screen.height * 0.5f;
			return p.x >= -m && p.x <= Screen.width + m && p.y >= -m && p.y <= Screen.height + m;
		}

		/// <summary>After each frame: renderers that come into or leave every camera's view are told so.</summary>
		internal static void UpdateVisibility()
		{
			List<Camera> cams = new List<Camera>();
			List<Renderer> renderers = new List<Renderer>();
			foreach (GameObject go in Engine.Objects())
				if (go.activeSelf)
					foreach (Component c in go.components)
					{
						if (c is Camera && ((Camera)c).enabled) cams.Add((Camera)c);
						if (c is Renderer) renderers.Add((Renderer)c);
					}
			foreach (Renderer r in renderers)
			{
				bool seen = r.enabled && cams.Exists(c => c.Sees(r));
				if (seen == r.visible || r.destroyed) continue;
				r.visible = seen;
				r.gameObject.SendMessage(seen ? "OnBecameVisible" : "OnBecameInvisible");
			}
		}
	}

	/// <summary>material makes the renderer's own copy of the shared one on first use, as the engine does.</summary>
	public class Renderer : Component
	{
		public bool enabled = true;
		public Material[] sharedMaterials = new Material[1];
		[NonSerialized] bool own;
		[NonSerialized] internal bool visible;

		void Own()
		{
			if (own) return;
			if (sharedMaterials.Length == 0) sharedMaterials = new Material[1];
			for (int i = 0; i < sharedMaterials.Length; i++)
				sharedMaterials[i] = sharedMaterials[i] == null ? new Material((Shader)null) : new Material(sharedMaterials[i]);
			own = true;
		}
		public Material sharedMaterial
		{
			get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
			set { if (sharedMaterials.Length == 0) sharedMaterials = new Material[1]; sharedMaterials[0] = value; }
		}
		public Material material { get { Own(); return sharedMaterials[0]; } set { Own(); sharedMaterials[0] = value; } }
		public Material[] materials { get { Own(); return (Material[])sharedMaterials.Clone(); } set { sharedMaterials = (Material[])value.Clone(); own = true; } }
	}

	public class MeshRenderer : Renderer { }

	public class LineRenderer : Renderer
	{
		Vector3[] points = new Vector3[0];
		public Color startColor = Color.white, endColor = Color.white;
		public float startWidth = 1f, endWidth = 1f;
		public int positionCount { get { return points.Length; } }
		public void SetVertexCount(int count) { Array.Resize(ref points, Math.Max(count, 0)); }
		public void SetPosition(int i, Vector3 p)
		{
			if (i < 0 || i >= points.Length) { Debug.LogError("LineRenderer.SetPosition index out of bounds!"); return; }
			points[i] = p;
		}
		public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
		public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
	}

	public class Material : Object
	{
		public Shader shader;
		public Color color = Color.white;
		public Texture mainTexture;
		public Vector2 mainTextureOffset;
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			name = source.name; shader = source.shader; color = source.color;
			mainTexture = source.mainTexture; mainTextureOffset = source.mainTextureOffset;
		}
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
		/// <summary>One shader object per name.</summary>
		public static Shader Find(string name)
		{
			Shader s;
			if (!found.TryGetValue(name, out s)) found[name] = s = new Shader { name = name };
			return s;
		}
		internal static void Reset() { found.Clear(); }
	}

	public class Texture : Object { }
	public class Texture2D : Texture { }

	public enum QualityLevel { Good = 3 }

	public static class QualitySettings
	{
		public static QualityLevel currentLevel = QualityLevel.Good;
	}

	public static class RenderSettings
	{
		public static Material skybox;
	}
}
