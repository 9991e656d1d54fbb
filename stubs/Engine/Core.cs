// Stand-in for the Unity engine: objects, components, the transform hierarchy and the behaviour
// lifecycle. Plain C#, no rendering; the frame loop that drives it is Player.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		private string objectName = string.Empty;
		internal bool destroyed;

		public virtual string name { get { return objectName; } set { objectName = value; } }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !(o is null) && !o.destroyed; }
		public override bool Equals(object other) { return ReferenceEquals(this, other); }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name; }

		internal Object CloneShallow() { return (Object)MemberwiseClone(); }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if (obj is null) return;
			Player.ScheduleDestroy(obj, Time.time + t);
		}
		public static void DestroyImmediate(Object obj) { if (!(obj is null)) Player.DestroyNow(obj); }
		/// <summary>
		/// Does nothing here; Unity keeps the object alive across scene loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object target) { }

		public static T Instantiate<T>(T original) where T : Object { return Cloner.Instantiate(original); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			T copy = Cloner.Instantiate(original);
			GameObject go = copy as GameObject ?? (copy as Component)?.gameObject;
			if (go != null) { go.transform.position = position; go.transform.rotation = rotation; }
			return copy;
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool selfActive = true;
		private readonly RectTransform rectTransform;

		public string tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			this.name = name;
			// Every object gets a RectTransform as its transform, where Unity gives a plain
			// Transform to objects other than UI ones.
			rectTransform = new RectTransform();
			rectTransform.Attach(this);
			components.Add(rectTransform);
			Player.roots.Add(this);
		}

		public Transform transform { get { return rectTransform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return selfActive; } }
		public bool activeInHierarchy
		{
			get { return selfActive && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			if (selfActive == value) return;
			bool before = activeInHierarchy;
			selfActive = value;
			if (before != activeInHierarchy) Lifecycle.HierarchyChanged(this, !before);
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject root in Player.roots.ToArray())
			{
				GameObject found = FindIn(root, name);
				if (found != null) return found;
			}
			return null;
		}
		private static GameObject FindIn(GameObject go, string name)
		{
			if (go.destroyed || !go.selfActive) return null;
			// Compares the whole name, so a name containing '/' is not read as a path, as Unity's
			// GameObject.Find reads it.
			if (go.name == name) return go;
			foreach (Transform child in go.transform.children.ToArray())
			{
				GameObject found = FindIn(child.gameObject, name);
				if (found != null) return found;
			}
			return null;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			c.Attach(this);
			components.Add(c);
			foreach (RequireComponent req in type.GetCustomAttributes<RequireComponent>(true))
				if (GetComponent(req.m_Type) == null) AddComponent(req.m_Type);
			Lifecycle.Added(c);
			return c;
		}

		/// <summary>The component of type T; a missing stand-in type is added, a missing app type gives null.</summary>
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type)
		{
			foreach (Component c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			if (Scene.IsStandIn(type) && !type.IsAbstract && typeof(Component).IsAssignableFrom(type)) return AddComponent(type);
			return null;
		}
		public T[] GetComponents<T>() { return components.Where(c => !c.destroyed).OfType<T>().ToArray(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var found = new List<T>(GetComponents<T>());
			foreach (Transform child in transform.children)
				if (!child.destroyed && (includeInactive || child.gameObject.activeInHierarchy))
					found.AddRange(child.gameObject.GetComponentsInChildren<T>(includeInactive));
			return found.ToArray();
		}
		public T GetComponentInChildren<T>()
		{
			// Own components are returned even when this object is inactive; Unity returns a
			// component only from an active object.
			foreach (Component c in components) if (!c.destroyed && c is T t) return t;
			foreach (Transform child in transform.children)
			{
				if (!child.gameObject.activeInHierarchy) continue;
				T found = child.gameObject.GetComponentInChildren<T>();
				if (found != null) return found;
			}
			return default(T);
		}
	}

	public class Component : Object
	{
		internal GameObject owner;
		internal void Attach(GameObject go) { owner = go; }

		public GameObject gameObject { get { return owner; } }
		public Transform transform { get { return owner.transform; } }
		public override string name { get { return owner.name; } set { owner.name = value; } }
		public string tag { get { return owner.tag; } set { owner.tag = value; } }
		public T GetComponent<T>() { return owner.GetComponent<T>(); }
		public T[] GetComponents<T>() { return owner.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return owner.GetComponentsInChildren<T>(includeInactive); }
	}

	public class Behaviour : Component
	{
		private bool isEnabled = true;
		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				if (isEnabled == value) return;
				isEnabled = value;
				if (owner != null && owner.activeInHierarchy) Lifecycle.EnabledChanged(this, value);
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started, onEnableCalled;

		public Coroutine StartCoroutine(IEnumerator routine) { return Player.StartCoroutine(this, routine); }
		public Coroutine StartCoroutine(string methodName)
		{
			MethodInfo m = Lifecycle.FindMethod(GetType(), methodName);
			return StartCoroutine((IEnumerator)m.Invoke(this, null));
		}
		public void StopCoroutine(Coroutine routine) { Player.StopCoroutine(this, routine); }
		public void StopCoroutine(IEnumerator routine) { Player.StopCoroutine(this, routine); }
		public void StopCoroutine(string methodName) { Player.StopCoroutine(this, methodName); }
		public void StopAllCoroutines() { Player.StopAllCoroutines(this); }
		public void Invoke(string methodName, float time) { Player.AddInvoke(this, methodName, time, -1f); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { Player.AddInvoke(this, methodName, time, repeatRate); }
		public void CancelInvoke(string methodName) { Player.CancelInvoke(this, methodName); }
		public void CancelInvoke() { Player.CancelInvoke(this, null); }
	}

	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> children = new List<Transform>();
		private Transform parentTransform;

		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent { get { return parentTransform; } set { SetParent(value); } }
		public int childCount { get { return children.Count; } }
		public Vector3 position
		{
			// World position is only the sum of the parents' local positions, ignoring their
			// rotation and scale, which Unity applies.
			get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
			set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
		}
		public Quaternion rotation
		{
			get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
			// Sets the local rotation as given and ignores the parent's rotation, where Unity
			// solves for the local rotation that yields this world rotation.
			set { localRotation = value; }
		}
		public Vector3 lossyScale
		{
			get
			{
				Vector3 p = parentTransform == null ? Vector3.one : parentTransform.lossyScale;
				return new Vector3(p.x * localScale.x, p.y * localScale.y, p.z * localScale.z);
			}
		}

		public void Rotate(Vector3 eulers) { localRotation = localRotation * Quaternion.Euler(eulers.x, eulers.y, eulers.z); }

		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == this || (p == null && parentTransform == null) || p == parentTransform) return;
			GameObject go = gameObject;
			bool before = go.activeInHierarchy;
			Vector3 world = position;
			if (parentTransform != null) parentTransform.children.Remove(this);
			else Player.roots.Remove(go);
			parentTransform = p;
			if (p != null) p.children.Add(this);
			else Player.roots.Add(go);
			if (worldPositionStays) position = world;
			if (before != go.activeInHierarchy) Lifecycle.HierarchyChanged(go, !before);
		}

		/// <summary>Child i; a child past the last one is added empty, as the scene would hold it.</summary>
		public Transform GetChild(int index)
		{
			// Only a negative index throws; an index past the last child adds children, where
			// Unity throws for that as well.
			if (index < 0) throw new UnityException("Transform child out of bounds");
			while (children.Count <= index) new GameObject("GameObject").transform.SetParent(this, false);
			return children[index];
		}
		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				t = t.children.FirstOrDefault(c => !c.destroyed && c.name == part);
				if (t == null) return null;
			}
			return t;
		}
		public int GetSiblingIndex() { return parentTransform == null ? Player.roots.IndexOf(gameObject) : parentTransform.children.IndexOf(this); }
		public void SetSiblingIndex(int index)
		{
			// A root object keeps its place here, while Unity reorders root objects within the
			// scene.
			if (parentTransform == null) return;
			parentTransform.children.Remove(this);
			parentTransform.children.Insert(Math.Max(0, Math.Min(index, parentTransform.children.Count)), this);
		}
		public void SetAsFirstSibling() { SetSiblingIndex(0); }
		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
		public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
	}

	public class RectTransform : Transform
	{
		public Vector2 anchoredPosition;
		public Vector2 sizeDelta = new Vector2(100f, 100f);
		public Vector2 pivot = new Vector2(0.5f, 0.5f);
		public Vector2 offsetMin;
		public Vector2 offsetMax;
		/// <summary>
		/// Built from sizeDelta and pivot alone, where Unity's rect also depends on the anchors and
		/// the parent's size; offsetMin and offsetMax here are plain fields not tied to the size.
		/// </summary>
		public Rect rect { get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); } }
	}

	public class UnityException : Exception
	{
		public UnityException(string message) : base(message) { }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type;
		public RequireComponent(Type requiredComponent) { m_Type = requiredComponent; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName) { }
	}

	/// <summary>Awake, OnEnable, OnDisable as Unity calls them when components and objects come and go.</summary>
	internal static class Lifecycle
	{
		private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		/// <summary>The parameterless method of that name, looked up once a type (every frame asks for Update).</summary>
		internal static MethodInfo FindMethod(Type type, string name)
		{
			if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (found != null) break;
			}
			methods[(type, name)] = found;
			return found;
		}

		internal static void Call(MonoBehaviour b, string message)
		{
			MethodInfo m = FindMethod(b.GetType(), message);
			if (m == null) return;
			try
			{
				object result = m.Invoke(b, null);
				// Any message returning IEnumerator becomes a coroutine, including Awake and
				// OnEnable, which Unity does not run as coroutines.
				if (result is IEnumerator routine) b.StartCoroutine(routine);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
		}

		internal static void Added(Component c)
		{
			if (c is MonoBehaviour b && c.gameObject.activeInHierarchy) Wake(b);
		}

		private static void Wake(MonoBehaviour b)
		{
			if (!b.awoken)
			{
				b.awoken = true;
				Scene.FillFields(b);
				Call(b, "Awake");
			}
			if (b.enabled && !b.onEnableCalled && !b.destroyed && b.gameObject.activeInHierarchy)
			{
				b.onEnableCalled = true;
				Call(b, "OnEnable");
			}
		}

		internal static void EnabledChanged(Behaviour c, bool enabled)
		{
			if (!(c is MonoBehaviour b)) return;
			if (enabled) Wake(b);
			else if (b.onEnableCalled) { b.onEnableCalled = false; Call(b, "OnDisable"); }
		}

		internal static void HierarchyChanged(GameObject go, bool nowActive)
		{
			var all = new List<GameObject>();
			Collect(go, all);
			foreach (GameObject o in all)
			{
				if (o != go && !o.selfActive) continue;
				foreach (MonoBehaviour b in o.components.OfType<MonoBehaviour>().ToArray())
				{
					if (b.destroyed) continue;
					if (nowActive) Wake(b);
					else
					{
						Player.StopAllCoroutines(b);
						if (b.onEnableCalled) { b.onEnableCalled = false; Call(b, "OnDisable"); }
					}
				}
			}
		}

		private static void Collect(GameObject go, List<GameObject> into)
		{
			if (!go.selfActive && into.Count > 0) return;
			into.Add(go);
			foreach (Transform t in go.transform.children.ToArray()) Collect(t.gameObject, into);
		}
	}
}
