// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component, Behaviour, MonoBehaviour):
// an object tree of GameObjects with components, "fake null" for destroyed objects, placeholders for scene and prefab
// content that is art and not written (see README). No rendering.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityStandIn;

namespace UnityEngine
{
	public enum HideFlags { None = 0, HideAndDontSave = 61 }

	public class Object
	{
		string m_Name = "";
		internal bool m_Destroyed;

		public virtual string name { get { return m_Name; } set { m_Name = value; } }
		public HideFlags hideFlags { get; set; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_Destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object other) { return ReferenceEquals(this, other) || (other == null && m_Destroyed); }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name; }

		public static T Instantiate<T>(T original) where T : Object { return Engine.Instantiate(original); }
		public static void Destroy(Object obj) { Engine.Destroy(obj); }
		public static void DestroyObject(Object obj) { Engine.Destroy(obj); }
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			// Here the root of any given object is kept across loads, with its whole tree; Unity's
			// DontDestroyOnLoad works only on root objects and warns, doing nothing, for a child.
			if (go != null) go.transform.root.gameObject.m_DontDestroy = true;
		}
	}

	public sealed class GameObject : Object
	{
		internal Transform m_Transform;
		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_Active = true;
		internal bool m_Placeholder;   // stands for content of a scene or prefab: missing children and components appear on demand
		internal bool m_Asset;         // a prefab loaded from Resources: not in the scene, never updated
		internal bool m_DontDestroy;
		string m_Tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false, false, null) { }
		internal GameObject(string name, bool placeholder, bool asset, Transform parent)
		{
			this.name = name;
			m_Placeholder = placeholder;
			m_Asset = asset;
			m_Transform = placeholder ? new RectTransform() : new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			if (parent != null) m_Transform.Attach(parent);
			else if (!asset) Engine.AddRoot(this);
		}

		public Transform transform { get { return m_Transform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return m_Active; } }
		public bool activeInHierarchy
		{
			get
			{
				if (m_Destroyed || !m_Active || m_Asset) return false;
				Transform p = m_Transform.m_Parent;
				return p == null || p.m_GameObject.activeInHierarchy;
			}
		}
		public string tag { get { return m_Tag; } set { m_Tag = value; } }
		public int layer { get; set; }

		public void SetActive(bool value)
		{
			if (m_Active == value) return;
			m_Active = value;
			// Activating sends Awake only to components not yet awoken; no OnEnable or OnDisable
			// is sent on activating or deactivating, unlike Unity.
			if (activeInHierarchy) Engine.AwakeTree(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type componentType)
		{
			if (componentType == typeof(Transform) || componentType == typeof(RectTransform)) return m_Transform;
			var c = (Component)Activator.CreateInstance(componentType, true);
			c.m_GameObject = this;
			m_Components.Add(c);
			if (m_Placeholder) Engine.FillPlaceholderFields(c);
			if (activeInHierarchy) Engine.AwakeComponent(c);
			return c;
		}

		internal Component FindComponent(Type type)
		{
			foreach (var c in m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}

		public Component GetComponent(Type type)
		{
			Component c = FindComponent(type);
			if (c == null && m_Placeholder && !type.IsAbstract && typeof(Component).IsAssignableFrom(type)
				&& !(type == typeof(RectTransform))) c = AddComponent(type);
			return c;
		}
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public T GetComponentInChildren<T>()
		{
			foreach (var go in Engine.Walk(this, false))
			{
				Component c = go.FindComponent(typeof(T));
				if (c != null) return (T)(object)c;
			}
			return GetComponent<T>();
		}

		public T[] GetComponentsInChildren<T>()
		{
			var list = new List<T>();
			foreach (var go in Engine.Walk(this, false))
				foreach (var c in go.m_Components)
					if (!c.m_Destroyed && c is T t) list.Add(t);
			return list.ToArray();
		}

		public static GameObject Find(string name) { return Engine.FindGameObject(name); }
	}

	public class Component : Object
	{
		internal GameObject m_GameObject;

		public GameObject gameObject { get { return m_GameObject; } }
		public Transform transform { get { return m_GameObject.m_Transform; } }
		public override string name { get { return m_GameObject.name; } set { m_GameObject.name = value; } }
		public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }

		public Component GetComponent(Type type) { return m_GameObject.GetComponent(type); }
		public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(); }

		// Called on a clone made by Instantiate, after its fields were copied: a component that holds a mutable
		// helper object makes its own here instead of sharing the original's.
		internal virtual void OnCloned() { }
	}

	public class Behaviour : Component
	{
		/// <summary>
		/// Changing enabled only sets the flag: Unity sends OnEnable or OnDisable when it changes,
		/// and this stub sends neither.
		/// </summary>
		public bool enabled { get; set; } = true;
		public bool isActiveAndEnabled { get { return enabled && m_GameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken, m_Started;

		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal bool m_Done;
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }
}
