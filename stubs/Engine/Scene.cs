// Stand-in for the unwritten scenes and prefabs, and for Unity's Instantiate: the scene objects that
// the scripts' fields name, and deep clones of object trees.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
	/// <summary>The scene as the scripts see it: one object per field name, made when first asked for.</summary>
	public static class Scene
	{
		internal static readonly Dictionary<string, GameObject> objects = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);

		/// <summary>The scene object of that name, made active at the root when there is none yet.</summary>
		public static GameObject Object(string name)
		{
			if (!objects.TryGetValue(name, out GameObject go) || go.destroyed)
			{
				go = new GameObject(name);
				objects[name] = go;
			}
			return go;
		}

		/// <summary>Types of the engine and plug-in stand-ins, which GetComponent adds when missing.</summary>
		public static bool IsStandIn(Type t)
		{
			string assembly = t.Assembly.GetName().Name;
			return assembly == "Engine" || assembly == "Plugins";
		}

		private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		internal static IEnumerable<FieldInfo> AllFields(Type t)
		{
			for (; t != null && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Fields | BindingFlags.DeclaredOnly)) yield return f;
		}

		private static bool Serialized(FieldInfo f)
		{
			return !f.IsInitOnly && !f.IsLiteral && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsDefined(typeof(NonSerializedAttribute), false);
		}

		/// <summary>Gives a waking app script what its scene would: the objects its empty fields name.</summary>
		internal static void FillFields(MonoBehaviour b)
		{
			if (IsStandIn(b.GetType())) return;
			foreach (FieldInfo f in AllFields(b.GetType()))
			{
				if (!Serialized(f) || IsStandIn(f.DeclaringType)) continue;
				object value = f.GetValue(b);
				if (value is Object o ? o : value != null) continue;
				object filled = SceneValue(f.FieldType, f.Name, 0);
				if (filled != null) f.SetValue(b, filled);
			}
		}

		private static object SceneValue(Type t, string name, int depth)
		{
			if (t == typeof(GameObject)) return Object(name);
			if (t == typeof(Sprite)) return new Sprite { name = name };
			if (t == typeof(Texture) || t == typeof(Texture2D)) return new Texture2D(8, 8) { name = name };
			if (t == typeof(Font)) return new Font { name = name };
			if (t == typeof(Material)) return new Material { name = name };
			if (typeof(Component).IsAssignableFrom(t)) return Object(name).GetComponent(t);
			if (t == typeof(string)) return string.Empty;
			if (t.IsArray) return t.GetArrayRank() == 1 ? Array.CreateInstance(t.GetElementType(), 0) : null;
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
			// Nested serializable classes are filled only seven levels deep here, whereas Unity's
			// serializer goes to ten.
			if (depth < 7 && t.IsClass && !typeof(Object).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false) && t.GetConstructor(Type.EmptyTypes) != null)
			{
				object inst = Activator.CreateInstance(t);
				foreach (FieldInfo f in AllFields(t))
				{
					if (!Serialized(f) || f.GetValue(inst) != null || typeof(Object).IsAssignableFrom(f.FieldType)) continue;
					object v = SceneValue(f.FieldType, f.Name, depth + 1);
					if (v != null) f.SetValue(inst, v);
				}
				return inst;
			}
			return null;
		}
	}

	/// <summary>Instantiate: a deep copy of the object tree; references inside the tree point into the copy.</summary>
	internal static class Cloner
	{
		internal static T Instantiate<T>(T original) where T : Object
		{
			if (!(original is GameObject) && !(original is Component)) return (T)original.CloneShallow();
			GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject copy = CopyTree(source, null, map);
			foreach (var pair in map.ToArray())
				if (pair.Value is Component c && !(c is Transform)) Remap(c, map);
			copy.name = source.name + "(Clone)";
			foreach (var pair in map.ToArray())
			{
				if (pair.Value is MonoBehaviour b && b.gameObject.activeInHierarchy)
					Lifecycle.Added(b);
			}
			return (T)map[original];
		}

		private static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			var go = new GameObject(source.name) { tag = source.tag };
			go.selfActive = source.selfActive;
			map[source] = go;
			map[source.transform] = go.transform;
			var t = (RectTransform)go.transform;
			var st = (RectTransform)source.transform;
			t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
			t.anchoredPosition = st.anchoredPosition; t.sizeDelta = st.sizeDelta; t.pivot = st.pivot;
			t.offsetMin = st.offsetMin; t.offsetMax = st.offsetMax;
			if (parent != null) t.SetParent(parent, false);
			foreach (Component c in source.components)
			{
				if (c is Transform || c.destroyed) continue;
				var cc = (Component)c.CloneShallow();
				cc.Attach(go);
				if (cc is MonoBehaviour b) { b.awoken = false; b.started = false; b.onEnableCalled = false; }
				go.components.Add(cc);
				map[c] = cc;
			}
			foreach (Transform child in source.transform.children.ToArray())
				if (!child.destroyed) CopyTree(child.gameObject, t, map);
			return go;
		}

		private static void Remap(Component c, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in Scene.AllFields(c.GetType()))
			{
				if (f.IsInitOnly || f.Name == "owner") continue;
				object v = f.GetValue(c);
				if (v == null) continue;
				if (v is Object o) { if (map.TryGetValue(o, out Object mapped)) f.SetValue(c, mapped); }
				else if (v is UnityEventBase) f.SetValue(c, Activator.CreateInstance(v.GetType()));
				else if (v is Array a && !(v is string))
				{
					var copy = (Array)a.Clone();
					for (int i = 0; i < copy.Length; i++)
						if (copy.GetValue(i) is Object e && map.TryGetValue(e, out Object m)) copy.SetValue(m, i);
					f.SetValue(c, copy);
				}
				else if (v is IList list && v.GetType().IsGenericType)
				{
					var copy = (IList)Activator.CreateInstance(v.GetType());
					foreach (object e in list) copy.Add(e is Object eo && map.TryGetValue(eo, out Object m) ? m : e);
					f.SetValue(c, copy);
				}
			}
		}
	}
}
