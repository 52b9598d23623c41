// Stand-in for the Unity engine: physics. Rigidbodies under gravity, stepped each fixed step; sphere and box
// colliders (each an oriented box core grown by a radius) whose overlaps raise collision and trigger messages;
// Raycast, OverlapSphere, Plane, LayerMask, Bounds and the CharacterController.
using System;
using System.Collections.Generic;
using UnityEngine.Simulation;

namespace UnityEngine
{
	/// <summary>
	/// Unity's enum also has VelocityChange, with value 2, which this stub leaves out.
	/// </summary>
	public enum ForceMode { Force = 0, Impulse = 1, Acceleration = 5 }

	public class Rigidbody : Component
	{
		[NonSerialized] Vector3 v, w;
		[NonSerialized] internal bool sleeping;
		public float mass = 1f, drag, angularDrag = 0.05f, maxAngularVelocity = 7f;
		public bool useGravity = true, isKinematic, freezeRotation;

		public Vector3 velocity { get { return v; } set { v = value; sleeping = false; } }
		public Vector3 angularVelocity { get { return w; } set { w = value; sleeping = false; } }
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		/// <summary>
		/// The transform moves at once in this stub; Unity moves the body to the new position
		/// during the next physics step.
		/// </summary>
		public void MovePosition(Vector3 p) { transform.position = p; }
		public void Sleep() { v = w = Vector3.zero; sleeping = true; }
		public void AddForce(Vector3 f, ForceMode mode) { if (!isKinematic) velocity += Change(f, mode); }
		public void AddTorque(Vector3 t) { AddTorque(t, ForceMode.Force); }
		public void AddTorque(Vector3 t, ForceMode mode) { if (!isKinematic) angularVelocity += Change(t, mode); }
		Vector3 Change(Vector3 f, ForceMode mode)
		{
			float m = Mathf.Max(mass, 1e-6f), dt = Time.fixedDeltaTime;
			return mode == ForceMode.Force ? f * (dt / m) : mode == ForceMode.Acceleration ? f * dt : mode == ForceMode.Impulse ? f / m : f;
		}
		public void AddExplosionForce(float force, Vector3 at, float radius, float upwards) { AddExplosionForce(force, at, radius, upwards, ForceMode.Force); }
		/// <summary>Pushes away from at (moved down by upwards), falling off linearly to nothing at radius.</summary>
		public void AddExplosionForce(float force, Vector3 at, float radius, float upwards, ForceMode mode)
		{
			Vector3 c = transform.position, dir = c - (at - Vector3.up * upwards);
			float dist = (c - at).magnitude;
			if (radius > 0f && dist > radius) return;
			AddForce((dir.sqrMagnitude > 1e-10f ? dir.normalized : Vector3.up) * (radius > 0f ? force * (1f - dist / radius) : force), mode);
		}
		internal void Integrate(float dt)
		{
			if (isKinematic || sleeping) return;
			if (useGravity) v += Physics.gravity * dt;
			v *= Mathf.Clamp01(1f - drag * dt);
			w *= Mathf.Clamp01(1f - angularDrag * dt);
			if (w.magnitude > maxAngularVelocity) w = w.normalized * maxAngularVelocity;
			transform.position += v * dt;
			if (!freezeRotation && w.sqrMagnitude > 1e-12f)
				transform.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w) * transform.rotation;
		}
	}

	/// <summary>A collider's world shape: the oriented box (centre c, rotation q, half extents h) grown by radius r.</summary>
	internal struct Core
	{
		internal Vector3 c, h;
		internal Quaternion q;
		internal float r;
		internal Vector3 Closest(Vector3 p)
		{
			Vector3 l = Quaternion.Inverse(q) * (p - c);
			return c + q * new Vector3(Mathf.Clamp(l.x, -h.x, h.x), Mathf.Clamp(l.y, -h.y, h.y), Mathf.Clamp(l.z, -h.z, h.z));
		}
		internal float Distance(Vector3 p) { return (p - Closest(p)).magnitude - r; }
		internal float Reach { get { return h.magnitude + r; } }
	}

	public class Collider : Component
	{
		public bool isTrigger;
		bool on = true;
		public bool enabled { get { return on; } set { on = value; } }
		public Rigidbody attachedRigidbody
		{
			get { for (Transform t = transform; t != null; t = t.parent) { Rigidbody r = t.GetComponent<Rigidbody>(); if (r != null) return r; } return null; }
		}
		internal virtual Core Shape() { return new Core { c = transform.position, q = transform.rotation }; }
		internal static float MaxAbs(float a, float b) { return Mathf.Max(Mathf.Abs(a), Mathf.Abs(b)); }
		internal Core Capsule(Vector3 center, float radius, float height, int axis)
		{
			Vector3 s = transform.lossyScale;
			float r = radius * MaxAbs(s[(axis + 1) % 3], s[(axis + 2) % 3]);
			Vector3 h = Vector3.zero;
			h[axis] = Mathf.Max(0f, height * Mathf.Abs(s[axis]) * 0.5f - r);
			return new Core { c = transform.TransformPoint(center), q = transform.rotation, h = h, r = r };
		}
		public Bounds bounds
		{
			get
			{
				Core k = Shape();
				Vector3 e = Vector3.one * k.r;
				for (int i = 0; i < 3; i++)
				{
					Vector3 axis = Vector3.zero;
					axis[i] = k.h[i];
					Vector3 a = k.q * axis;
					e += new Vector3(Mathf.Abs(a.x), Mathf.Abs(a.y), Mathf.Abs(a.z));
				}
				return new Bounds(k.c, e * 2f);
			}
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		internal override Core Shape()
		{
			Vector3 s = transform.lossyScale;
			return new Core { c = transform.TransformPoint(center), q = transform.rotation, r = radius * MaxAbs(MaxAbs(s.x, s.y), s.z) };
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center, size = Vector3.one;
		internal override Core Shape()
		{
			Vector3 h = Vector3.Scale(size, transform.lossyScale) * 0.5f;
			return new Core { c = transform.TransformPoint(center), q = transform.rotation, h = new Vector3(Mathf.Abs(h.x), Mathf.Abs(h.y), Mathf.Abs(h.z)) };
		}
	}

	[Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

	/// <summary>An upright capsule moved by Move: pushed out of solid colliders, grounded when pushed up.</summary>
	public class CharacterController : Collider
	{
		public Vector3 center;
		public float radius = 0.5f, height = 2f;
		public bool isGrounded { get; private set; }
		public Vector3 velocity { get; private set; }
		internal override Core Shape() { return Capsule(center, radius, height, 1); }
		/// <summary>
		/// Move jumps straight to start + motion and then pushes out of whatever overlaps there, so
		/// a move longer than a collider's thickness can pass through it, and no slope limit or
		/// step offset is applied; Unity's controller sweeps the capsule along the motion and uses
		/// slopeLimit and stepOffset.
		/// </summary>
		public CollisionFlags Move(Vector3 motion)
		{
			Vector3 start = transform.position;
			transform.position = start + motion;
			CollisionFlags flags = CollisionFlags.None;
			foreach (Collider c in Physics.Colliders(Physics.AllLayers))
			{
				if (c.isTrigger || c.transform.IsChildOf(transform)) continue;
				Vector3 pa, pb;
				float gap = Physics.Gap(Shape(), c.Shape(), out pa, out pb);
				if (gap >= 0f) continue;
				Vector3 n = Physics.Normal(pa, pb, Shape(), c.Shape());
				transform.position += n * -gap;
				flags |= n.y > 0.7f ? CollisionFlags.Below : n.y < -0.7f ? CollisionFlags.Above : CollisionFlags.Sides;
			}
			isGrounded = (flags & CollisionFlags.Below) != 0;
			velocity = Time.deltaTime > 0f ? (transform.position - start) / Time.deltaTime : Vector3.zero;
			return flags;
		}
	}

	public class Collision
	{
		public Vector3 relativeVelocity { get; internal set; }
		public Collider collider { get; internal set; }
		public GameObject gameObject { get { return collider.gameObject; } }
	}

	public struct RaycastHit
	{
		public Vector3 point, normal;
		public float distance;
		public Collider collider;
		public Transform transform { get { return collider == null ? null : collider.transform; } }
	}

	public struct Ray
	{
		Vector3 dir;
		public Vector3 origin;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; dir = direction.normalized; }
		public Vector3 direction { get { return dir; } set { dir = value.normalized; } }
	}

	public struct Plane
	{
		public Vector3 normal;
		public float distance;
		public Plane(Vector3 inNormal, Vector3 inPoint) { normal = inNormal.normalized; distance = -Vector3.Dot(normal, inPoint); }
		/// <summary>enter is the distance along the ray; false when parallel or behind.</summary>
		public bool Raycast(Ray ray, out float enter)
		{
			float d = Vector3.Dot(ray.direction, normal);
			if (Mathf.Abs(d) < 1e-7f) { enter = 0f; return false; }
			enter = -(Vector3.Dot(ray.origin, normal) + distance) / d;
			return enter > 0f;
		}
	}

	public struct Bounds
	{
		public Vector3 center, extents;
		public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
	}

	public struct LayerMask
	{
		public int value;
		// the built-in layers and the project's named ones
		static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", null, null, null, "ground" };
		public static implicit operator LayerMask(int v) { return new LayerMask { value = v }; }
		/// <summary>
		/// Names are looked up in this fixed table; Unity reads the project's layer settings and
		/// gives -1 for a name not defined there.
		/// </summary>
		public static int NameToLayer(string name) { return Array.IndexOf(names, name); }
	}

	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
		public const int AllLayers = -1, IgnoreRaycastLayer = 1 << 2, DefaultRaycastLayers = ~IgnoreRaycastLayer;
		static Dictionary<long, Collider[]> touching = new Dictionary<long, Collider[]>();

		/// <summary>Colliders that take part: enabled, on an active object whose layer is in mask.</summary>
		internal static List<Collider> Colliders(int mask)
		{
			List<Collider> l = new List<Collider>();
			foreach (GameObject go in Engine.Objects())
				if (go.activeSelf && (mask & (1 << go.layer)) != 0)
					foreach (Component c in go.components) if (c is Collider && Live((Collider)c)) l.Add((Collider)c);
			return l;
		}
		static bool Live(Collider c) { return c != null && c.enabled && c.gameObject.activeSelf; }

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Raycast(ray.origin, ray.direction, out hitInfo, distance, layerMask);
		}
		/// <summary>The nearest collider surface along the ray; colliders holding the origin are not hit.</summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = new RaycastHit();
			Vector3 d = direction.normalized;
			if (d.sqrMagnitude < 0.5f) return false;
			bool found = false;
			foreach (Collider c in Colliders(layerMask))
			{
				Core k = c.Shape();
				float t;
				if (!Cast(k, origin, d, found ? hitInfo.distance : distance, out t)) continue;
				found = true;
				Vector3 p = origin + d * t, n = p - k.Closest(p);
				if (n.magnitude < k.r * 0.5f + 1e-3f) n = p - d * 0.01f - k.Closest(p - d * 0.01f);
				hitInfo = new RaycastHit { point = p, distance = t, collider = c, normal = n.sqrMagnitude > 1e-12f ? n.normalized : -d };
			}
			return found;
		}

		// Enters the core's box grown by r (slab test), then walks on by the distance to the shape.
		static bool Cast(Core k, Vector3 o, Vector3 d, float limit, out float t)
		{
			t = 0f;
			if (k.Distance(o) <= 0f) return false;
			Quaternion inv = Quaternion.Inverse(k.q);
			Vector3 lo = inv * (o - k.c), ld = inv * d;
			float t0 = 0f, t1 = limit;
			for (int i = 0; i < 3; i++)
			{
				float e = k.h[i] + k.r;
				if (Mathf.Abs(ld[i]) < 1e-9f) { if (Mathf.Abs(lo[i]) > e) return false; continue; }
				float a = (-e - lo[i]) / ld[i], b = (e - lo[i]) / ld[i];
				t0 = Mathf.Max(t0, Mathf.Min(a, b));
				t1 = Mathf.Min(t1, Mathf.Max(a, b));
				if (t0 > t1) return false;
			}
			t = t0;
			for (int i = 0; i < 64 && t <= t1; i++)
			{
				float s = k.Distance(o + d * t);
				if (s < 1e-4f) return true;
				t += s;
			}
			return false;
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
		{
			return Colliders(layerMask).FindAll(c => c.Shape().Distance(position) <= radius).ToArray();
		}

		/// <summary>Gap between two shapes (negative when they overlap), by alternating closest points.</summary>
		internal static float Gap(Core a, Core b, out Vector3 pa, out Vector3 pb)
		{
			pa = a.Closest(b.c);
			pb = b.Closest(pa);
			for (int i = 0; i < 24; i++)
			{
				Vector3 next = a.Closest(pb);
				if ((next - pa).sqrMagnitude < 1e-12f) break;
				pa = next;
				pb = b.Closest(pa);
			}
			return (pa - pb).magnitude - a.r - b.r;
		}
		internal static Vector3 Normal(Vector3 pa, Vector3 pb, Core a, Core b)
		{
			Vector3 n = pa - pb;
			if (n.sqrMagnitude < 1e-10f) n = a.c - b.c;
			return n.sqrMagnitude < 1e-10f ? Vector3.up : n.normalized;
		}

		internal static void Reset() { gravity = new Vector3(0f, -9.81f, 0f); touching.Clear(); }

		static bool Dynamic(Rigidbody r) { return r != null && !r.isKinematic; }
		static bool Mover(Collider c) { Rigidbody r = c.attachedRigidbody; return (r != null && !r.sleeping) || c is CharacterController; }

		/// <summary>One fixed step: bodies move (in smaller steps when fast), overlaps raise messages and stop bodies.</summary>
		internal static void Step(float dt)
		{
			List<Rigidbody> bodies = new List<Rigidbody>();
			float fastest = 0f;
			foreach (GameObject go in Engine.Objects())
				if (go.activeSelf)
					foreach (Component c in go.components)
						if (c is Rigidbody && !c.destroyed) { bodies.Add((Rigidbody)c); fastest = Mathf.Max(fastest, ((Rigidbody)c).velocity.magnitude); }
			int n = Mathf.Clamp(Mathf.CeilToInt(fastest * dt / 0.25f), 1, 10);
			Dictionary<long, Collider[]> now = new Dictionary<long, Collider[]>();
			for (int s = 0; s < n; s++)
			{
				foreach (Rigidbody rb in bodies) if (rb != null && rb.gameObject.activeSelf) rb.Integrate(dt / n);
				Contacts(now);
			}
			foreach (KeyValuePair<long, Collider[]> kv in touching)
			{
				Collider a = kv.Value[0], b = kv.Value[1];
				if (!(a.isTrigger || b.isTrigger) || !Live(a) || !Live(b)) continue;
				string m = now.ContainsKey(kv.Key) ? "OnTriggerStay" : "OnTriggerExit";
				a.gameObject.SendMessage(m, b);
				if (Live(b)) b.gameObject.SendMessage(m, a);
			}
			touching = now;
		}

		static void Contacts(Dictionary<long, Collider[]> now)
		{
			List<Collider> all = Colliders(AllLayers);
			List<Collider> movers = all.FindAll(Mover);
			all.RemoveAll(Mover);
			all.InsertRange(0, movers);
			for (int i = 0; i < movers.Count; i++)
				for (int j = i + 1; j < all.Count; j++)
				{
					Collider a = all[i], b = all[j];
					if (!Live(a) || !Live(b)) continue;
					Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
					bool trigger = a.isTrigger || b.isTrigger;
					if ((ra != null && ra == rb) || (!trigger && !Dynamic(ra) && !Dynamic(rb))) continue;
					Core ka = a.Shape(), kb = b.Shape();
					if ((ka.c - kb.c).magnitude > ka.Reach + kb.Reach) continue;
					Vector3 pa, pb;
					float gap = Gap(ka, kb, out pa, out pb);
					if (gap > 0f) continue;
					long key = Math.Min(a.id, b.id) * 0x100000000L + Math.Max(a.id, b.id);
					bool fresh = !touching.ContainsKey(key) && !now.ContainsKey(key);
					now[key] = new[] { a, b };
					if (trigger)
					{
						if (!fresh) continue;
						a.gameObject.SendMessage("OnTriggerEnter", b);
						if (Live(b) && Live(a)) b.gameObject.SendMessage("OnTriggerEnter", a);
						continue;
					}
					Vector3 normal = Normal(pa, pb, ka, kb), rel = Velocity(ra) - Velocity(rb);
					Resolve(ra, rb, normal, -gap);
					if (!fresh) continue;
					// Only OnCollisionEnter is raised for solid contacts in this stub; Unity also
					// sends OnCollisionStay and OnCollisionExit.
					a.gameObject.SendMessage("OnCollisionEnter", Hit(b, rel));
					if (Live(b)) b.gameObject.SendMessage("OnCollisionEnter", Hit(a, -rel));
				}
		}

		static Vector3 Velocity(Rigidbody r) { return r == null ? Vector3.zero : r.velocity; }
		static Collision Hit(Collider other, Vector3 rel) { return new Collision { collider = other, relativeVelocity = rel }; }

		// Pushes the movable bodies apart and takes away their closing speed (no bounce).
		static void Resolve(Rigidbody ra, Rigidbody rb, Vector3 n, float depth)
		{
			float ia = Dynamic(ra) ? 1f / Mathf.Max(ra.mass, 1e-6f) : 0f, ib = Dynamic(rb) ? 1f / Mathf.Max(rb.mass, 1e-6f) : 0f;
			if (ia + ib <= 0f) return;
			Vector3 push = n * (depth / (ia + ib));
			if (ia > 0f) ra.transform.position += push * ia;
			if (ib > 0f) rb.transform.position -= push * ib;
			float vn = Vector3.Dot(Velocity(ra) - Velocity(rb), n);
			if (vn >= 0f) return;
			Vector3 j = n * (-vn / (ia + ib));
			if (ia > 0f) ra.velocity += j * ia;
			if (ib > 0f) rb.velocity -= j * ib;
		}
	}
}
