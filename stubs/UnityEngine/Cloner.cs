// Stand-in for the Unity engine: Instantiate. Clones a whole hierarchy, copies serialized fields
// (public or [SerializeField]; every field of the engine's and plug-ins' own types) and remaps references
// that point inside the cloned hierarchy to the clone. As in Unity 3.x, the whole clone comes out active.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Simulation;

namespace UnityEngine
{
	internal static class Cloner
	{
		static readonly Assembly engineAssembly = typeof(Object).Assembly;

		/// <summary>A new script as AddComponent makes it: constructed, its serialized fields never null.</summary>
		internal static Component New(Type type)
		{
			Component c = (Component)Construct(type);
			Defaults(c, 0);
			return c;
		}

		// runs the parameterless constructor (field initializers) where there is one
		static object Construct(Type type)
		{
			ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
		}

		// the engine's and the plug-ins' own types keep all their fields; scripts only their serialized ones
		static bool StandIn(Assembly a) { return a == engineAssembly || a.GetName().Name == "Plugins"; }

		// The engine's serializer never leaves a script's serialized string, array, list or [Serializable] field null.
		internal static void Defaults(object o, int depth)
		{
			for (Type t = o.GetType(); t != null && !StandIn(t.Assembly); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!Serialized(f) || f.GetValue(o) != null) continue;
					Type ft = f.FieldType;
					object v = null;
					if (ft == typeof(string)) v = "";
					else if (ft.IsArray && ft.GetArrayRank() == 1) v = Array.CreateInstance(ft.GetElementType(), 0);
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(ft);
					else if (depth < 7 && ft.IsClass && !ft.IsAbstract && !typeof(Object).IsAssignableFrom(ft) && !typeof(Delegate).IsAssignableFrom(ft)
						&& ft.IsDefined(typeof(SerializableAttribute), false) && ft.GetConstructor(Type.EmptyTypes) != null)
					{
						v = Activator.CreateInstance(ft);
						Defaults(v, depth + 1);
					}
					if (v != null) f.SetValue(o, v);
				}
		}

		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? ((Component)original).gameObject;
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<Component> added = new List<Component>();
			GameObject copy = CloneTree(src, null, map, added);
			copy.name = src.name + "(Clone)";
			foreach (KeyValuePair<object, object> kv in new List<KeyValuePair<object, object>>(map))
				if (kv.Key is Component && !(kv.Key is Transform)) CopyFields((Component)kv.Key, (Component)kv.Value, map);
			copy.transform.position = position ?? src.transform.position;
			copy.transform.rotation = rotation ?? src.transform.rotation;
			foreach (Component c in added) Engine.ComponentAdded(c);
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map, List<Component> added)
		{
			GameObject go = new GameObject(src.name);
			go.tag = src.tag;
			go.layer = src.layer;
			map[src] = go;
			Transform t = go.transform, st = src.transform;
			map[st] = t;
			t.lp = st.lp; t.lr = st.lr; t.ls = st.ls;
			t.SetParentLocal(parent);
			foreach (Component c in src.components)
			{
				if (c is Transform || c.destroyed) continue;
				Component n = (Component)Construct(c.GetType());
				n.go = go;
				go.components.Add(n);
				map[c] = n;
				added.Add(n);
			}
			foreach (Transform child in st.Children())
				if (!child.destroyed) CloneTree(child.gameObject, t, map, added);
			return go;
		}

		static bool Serialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
			if (StandIn(f.DeclaringType.Assembly)) return true;
			return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
		}

		static void CopyFields(Component from, Component to, Dictionary<object, object> map)
		{
			if (from is Behaviour) ((Behaviour)to).enabledSelf = ((Behaviour)from).enabledSelf;
			for (Type t = from.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (Serialized(f)) f.SetValue(to, Copy(f.GetValue(from), map, 0));
		}

		static object Copy(object v, Dictionary<object, object> map, int depth)
		{
			if (v == null) return null;
			if (v is Object)
			{
				object m;
				return map.TryGetValue(v, out m) ? m : v;
			}
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType || depth > 8 || v is Delegate) return v;
			if (t.IsArray)
			{
				Array a = (Array)v;
				// A multidimensional array comes back here as a shallow copy of the original.
				// Unity does not serialize such arrays, so in Unity the clone keeps whatever its
				// own constructor gave that field.
				if (a.Rank != 1) return a.Clone();
				Array n = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) n.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
				return n;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList l = (IList)Activator.CreateInstance(t);
				foreach (object o in (IList)v) l.Add(Copy(o, map, depth + 1));
				return l;
			}
			if (t.IsDefined(typeof(SerializableAttribute), false) && !(v is IEnumerable))
			{
				object n = Construct(t);
				for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
					foreach (FieldInfo f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (!f.IsStatic && !f.IsInitOnly) f.SetValue(n, Copy(f.GetValue(v), map, depth + 1));
				return n;
			}
			return v;
		}
	}
}
