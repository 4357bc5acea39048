// Stand-in for the Unity player loop: the host that the Player program and the tests drive. It keeps the scene's
// root objects, runs Awake/Start/Update/OnDestroy, coroutines and LeanTween once a frame, destroys objects at the
// end of the frame, loads scenes (which only name their root objects and scripts), and makes placeholders for
// what a scene or prefab would hold.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace UnityStandIn
{
	public static class Engine
	{
		static readonly List<GameObject> s_Roots = new List<GameObject>();
		static readonly List<Object> s_DestroyQueue = new List<Object>();
		static readonly List<Routine> s_Routines = new List<Routine>();
		static readonly Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>();
		static readonly List<string> s_SceneOrder = new List<string>();
		static string s_PendingScene;
		static int s_DeferAwake;
		static int s_FillDepth;

		public static string ActiveScene { get; private set; }
		public static int FrameCount { get; private set; }
		public static bool QuitRequested { get; internal set; }
		public static readonly List<string> OpenedURLs = new List<string>();
		internal static event Action s_Frame;
		static readonly List<Action> s_Later = new List<Action>();

		/// <summary>Runs the action at the start of the next frame, as an answer from a server arrives.</summary>
		internal static void Later(Action action) { s_Later.Add(action); }

		/// <summary>Forgets everything, as a new start of the program does. PlayerPrefs are read again from their file.</summary>
		public static void Reset()
		{
			foreach (var root in s_Roots.ToList()) DestroyNow(root);
			s_Roots.Clear(); s_DestroyQueue.Clear(); s_Later.Clear(); s_Routines.Clear(); s_Scenes.Clear(); s_SceneOrder.Clear();
			s_PendingScene = null; ActiveScene = null; FrameCount = 0; QuitRequested = false; OpenedURLs.Clear();
			Time.Reset(); Input.Reset(); PlayerPrefs.Reload(); Resources.Reset(); LeanTween.Reset(); BillingService.Reset();
		}

		public static void RegisterScene(string name, Action build)
		{
			if (!s_Scenes.ContainsKey(name)) s_SceneOrder.Add(name);
			s_Scenes[name] = build;
		}

		public static IEnumerable<GameObject> Roots { get { return s_Roots.Where(r => !r.m_Destroyed); } }

		internal static void AddRoot(GameObject go) { if (!s_Roots.Contains(go)) s_Roots.Add(go); }
		internal static void RemoveRoot(GameObject go) { s_Roots.Remove(go); }

		// ---- the frame ----

		public static void Step(float seconds)
		{
			FrameCount++;
			Time.Advance(seconds);
			var later = s_Later.ToList();
			s_Later.Clear();
			foreach (var action in later) action();
			var behaviours = AllBehaviours();
			foreach (var b in behaviours)
				if (!b.m_Started && b.m_Awoken && b.isActiveAndEnabled)
				{
					b.m_Started = true;
					// Only the call is made: a Start declared as IEnumerator gets its enumerator
					// built and dropped, so none of its body runs, whereas Unity runs such a Start
					// as a coroutine.
					SendMessage(b, "Start");
				}
			foreach (var b in behaviours)
				if (b.m_Started && b.isActiveAndEnabled) SendMessage(b, "Update");
			RunRoutines();
			s_Frame?.Invoke();
			EndOfFrame();
			Input.EndFrame();
		}

		/// <summary>Runs frames of the given step until the game time has passed.</summary>
		public static void Run(float seconds, float step = 1f / 30)
		{
			for (float t = 0; t < seconds - 1e-4f; t += step) Step(step);
		}

		static List<MonoBehaviour> AllBehaviours()
		{
			var list = new List<MonoBehaviour>();
			foreach (var root in s_Roots.ToList())
				foreach (var go in Walk(root, false))
					foreach (var c in go.m_Components)
						if (c is MonoBehaviour mb && !mb.m_Destroyed) list.Add(mb);
			return list;
		}

		static void EndOfFrame()
		{
			while (s_DestroyQueue.Count > 0)
			{
				var batch = s_DestroyQueue.ToList();
				s_DestroyQueue.Clear();
				foreach (var o in batch) DestroyNow(o);
			}
			if (s_PendingScene != null)
			{
				string scene = s_PendingScene;
				s_PendingScene = null;
				LoadSceneNow(scene);
			}
		}

		// ---- scenes ----

		internal static void LoadLevel(string name)
		{
			// An unknown scene throws here, which ends the frame, whereas Unity logs an error and
			// keeps the current scene.
			if (!s_Scenes.ContainsKey(name)) throw new ArgumentException("Scene '" + name + "' is not in the scene list");
			s_PendingScene = name;
		}

		static void LoadSceneNow(string name)
		{
			foreach (var root in s_Roots.ToList()) if (!root.m_DontDestroy) DestroyNow(root);
			ActiveScene = name;
			var before = new HashSet<GameObject>(s_Roots);
			s_DeferAwake++;
			try { s_Scenes[name](); }
			finally { s_DeferAwake--; }
			foreach (var root in s_Roots.ToList()) if (!before.Contains(root)) AwakeTree(root);
			int index = s_SceneOrder.IndexOf(name);
			foreach (var b in AllBehaviours()) SendMessage(b, "OnLevelWasLoaded", index);
		}

		/// <summary>A root object of the scene being built, as a scene file holds it: a placeholder for its content.</summary>
		public static GameObject CreateSceneRoot(string name) { return new GameObject(name, true, false, null); }

		// ---- lifecycle ----

		internal static void AwakeComponent(Component c)
		{
			if (s_DeferAwake > 0 || !(c is MonoBehaviour mb) || mb.m_Awoken) return;
			mb.m_Awoken = true;
			SendMessage(mb, "Awake");
		}

		internal static void AwakeTree(GameObject root)
		{
			if (s_DeferAwake > 0) return;
			foreach (var go in Walk(root, false))
				foreach (var c in go.m_Components.ToList())
					if (!c.m_Destroyed && go.activeInHierarchy) AwakeComponent(c);
		}

		/// <summary>Depth-first pre-order, the root first; inactive objects and their children are skipped unless asked.</summary>
		internal static IEnumerable<GameObject> Walk(GameObject root, bool includeInactive)
		{
			if (root.m_Destroyed || (!includeInactive && !root.m_Active)) yield break;
			yield return root;
			foreach (var child in root.m_Transform.m_Children.ToList())
				foreach (var go in Walk(child.m_GameObject, includeInactive)) yield return go;
		}

		public static IEnumerable<GameObject> WalkAll(GameObject root) { return Walk(root, true); }

		/// <summary>The components an object has, without making any on a placeholder.</summary>
		public static IEnumerable<Component> ComponentsOf(GameObject go) { return go.m_Components.Where(c => !c.m_Destroyed).ToList(); }

		static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();

		/// <summary>Calls the method of that name on the object, public or not, declared on its class or a base class, as
		/// the engine calls its messages. Returns false when there is none.</summary>
		public static bool SendMessage(object target, string method, params object[] args)
		{
			Type type = target.GetType();
			if (!s_Methods.TryGetValue((type, method), out MethodInfo m))
			{
				for (Type t = type; t != null && m == null; t = t.BaseType)
					m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(x => x.Name == method && x.GetParameters().Length <= 1);
				s_Methods[(type, method)] = m;
			}
			if (m == null) return false;
			object[] pass = m.GetParameters().Length == 0 ? null : new[] { args.Length > 0 ? args[0] : null };
			// An exception thrown by the message is rethrown with its own stack and stops the rest
			// of Step, while Unity logs an exception from a script's message and goes on with the
			// other scripts.
			try { m.Invoke(target, pass); }
			catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
			return true;
		}

		// ---- destroy ----

		internal static void Destroy(Object obj)
		{
			if (obj == null || s_DestroyQueue.Contains(obj)) return;
			s_DestroyQueue.Add(obj);
		}

		static void DestroyNow(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.m_Destroyed) return;
			if (obj is GameObject go)
			{
				foreach (var child in go.m_Transform.m_Children.ToList()) DestroyNow(child.m_GameObject);
				foreach (var c in go.m_Components.ToList()) if (!(c is Transform)) DestroyNow(c);
				go.m_Destroyed = true;
				go.m_Transform.m_Destroyed = true;
				if (go.m_Transform.m_Parent != null) go.m_Transform.m_Parent.m_Children.Remove(go.m_Transform);
				s_Roots.Remove(go);
			}
			else if (obj is Transform t) DestroyNow(t.m_GameObject);
			else if (obj is Component c)
			{
				if (c is MonoBehaviour mb && mb.m_Awoken) SendMessage(mb, "OnDestroy");
				c.m_Destroyed = true;
				c.m_GameObject.m_Components.Remove(c);
			}
			else obj.m_Destroyed = true;
		}

		// ---- find and placeholders ----

		internal static GameObject FindGameObject(string name)
		{
			foreach (var root in s_Roots.ToList())
			{
				if (name.Contains("/"))
				{
					int slash = name.IndexOf('/');
					if (root.m_Active && root.name == name.Substring(0, slash))
					{
						Transform t = root.m_Transform.Find(name.Substring(slash + 1));
						if (t != null && t.m_GameObject.activeInHierarchy) return t.m_GameObject;
					}
					continue;
				}
				foreach (var go in Walk(root, false)) if (go.name == name) return go;
			}
			if (name.Contains("/")) return null;
			// What the scene would hold is made under its first root placeholder (its canvas), in a group of its own,
			// since scene objects have a parent that the code may show or hide.
			GameObject canvas = s_Roots.FirstOrDefault(r => r.m_Placeholder && !r.m_DontDestroy && r.m_Active && !r.m_Destroyed);
			// Unity's GameObject.Find returns null when nothing matches; here only a name with a
			// slash gives null, and any other unmatched name gets a new placeholder, made a root
			// when no active placeholder canvas exists.
			if (canvas == null) return CreateSceneRoot(name);
			return CreatePlaceholder(name, CreatePlaceholder(name + "Group", canvas.m_Transform).transform);
		}

		internal static GameObject CreatePlaceholder(string name, Transform parent)
		{
			var go = new GameObject(name, true, parent != null && parent.m_GameObject.m_Asset, parent);
			return go;
		}

		static bool IsArt(Type t)
		{
			return t == typeof(Sprite) || typeof(Texture).IsAssignableFrom(t) || t == typeof(Material) || t == typeof(Shader)
				|| t == typeof(AudioClip);
		}

		/// <summary>Gives a component added to a placeholder what the scene or prefab would have wired to it: a
		/// placeholder for each serialized field of an engine type that is null (children named after the fields, blank
		/// art).</summary>
		internal static void FillPlaceholderFields(Component c)
		{
			if (s_FillDepth > 4) return;
			s_FillDepth++;
			try
			{
				foreach (var f in SerializedFields(c.GetType()))
				{
					Type ft = f.FieldType;
					if (ft.IsArray && typeof(Object).IsAssignableFrom(ft.GetElementType()))
					{
						var arr = (Array)f.GetValue(c);
						if (arr == null) continue;
						for (int i = 0; i < arr.Length; i++)
							if (arr.GetValue(i) == null) arr.SetValue(PlaceholderFor(ft.GetElementType(), f.Name + i, c), i);
					}
					else if (typeof(Object).IsAssignableFrom(ft) && (Object)f.GetValue(c) == null)
						f.SetValue(c, PlaceholderFor(ft, f.Name, c));
				}
			}
			finally { s_FillDepth--; }
		}

		static object PlaceholderFor(Type t, string name, Component owner)
		{
			if (IsArt(t)) return Resources.Blank(t, name);
			if (t == typeof(GameObject)) return CreatePlaceholder(name, owner.transform);
			// Engine components only: a field of one of the game's own scripts is wired by the scene or found by the code.
			if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && t.Assembly == typeof(Engine).Assembly)
				return CreatePlaceholder(name, owner.transform).GetComponent(t);
			return null;
		}

		internal static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			// Fields declared in this stub's own assembly count as serialized even when private
			// and unmarked, so Instantiate copies them and placeholders fill them; Unity
			// serializes only public fields and those marked SerializeField.
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false) || t.Assembly == typeof(Engine).Assembly))
						yield return f;
		}

		// ---- instantiate ----

		internal static T Instantiate<T>(T original) where T : Object
		{
			if (original is Component comp)
			{
				GameObject cloneGo = Instantiate(comp.gameObject);
				int index = comp.gameObject.m_Components.IndexOf(comp);
				return (T)(object)cloneGo.m_Components[index];
			}
			// Any other object, such as a Material or Sprite, comes back as the same instance
			// here, whereas Unity's Instantiate makes a copy of it.
			if (!(original is GameObject go)) return original;
			var map = new Dictionary<Object, Object>();
			s_DeferAwake++;
			GameObject clone;
			try
			{
				clone = CloneTree(go, null, map);
				clone.name = go.name + "(Clone)";
				foreach (var pair in map)
					if (pair.Key is Component src && !(src is Transform)) CopyFields(src, (Component)pair.Value, map);
			}
			finally { s_DeferAwake--; }
			if (clone.activeInHierarchy) AwakeTree(clone);
			return (T)(object)clone;
		}

		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.name, src.m_Placeholder, false, parent);
			if (!(src.m_Transform is RectTransform) && go.m_Transform is RectTransform)
			{
				go.m_Components.Remove(go.m_Transform);
				var t = new Transform { m_GameObject = go };
				if (parent != null) { parent.m_Children.Remove(go.m_Transform); t.Attach(parent); }
				go.m_Transform = t;
				go.m_Components.Insert(0, t);
			}
			else if (src.m_Transform is RectTransform && !(go.m_Transform is RectTransform))
			{
				go.m_Components.Remove(go.m_Transform);
				var t = new RectTransform { m_GameObject = go };
				if (parent != null) { parent.m_Children.Remove(go.m_Transform); t.Attach(parent); }
				go.m_Transform = t;
				go.m_Components.Insert(0, t);
				if (src.m_Transform is RectTransform rs) t.sizeDelta = rs.sizeDelta;
			}
			go.m_Active = src.m_Active;
			go.tag = src.tag;
			go.layer = src.layer;
			go.m_Transform.m_LocalPosition = src.m_Transform.m_LocalPosition;
			go.m_Transform.m_LocalScale = src.m_Transform.m_LocalScale;
			go.m_Transform.m_LocalRotation = src.m_Transform.m_LocalRotation;
			if (src.m_Transform is RectTransform srt && go.m_Transform is RectTransform drt) drt.sizeDelta = srt.sizeDelta;
			map[src] = go;
			map[src.m_Transform] = go.m_Transform;
			foreach (var c in src.m_Components)
			{
				if (c is Transform || c.m_Destroyed) continue;
				var copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.m_GameObject = go;
				go.m_Components.Add(copy);
				map[c] = copy;
			}
			foreach (var child in src.m_Transform.m_Children)
				if (!child.m_Destroyed) CloneTree(child.m_GameObject, go.m_Transform, map);
			return go;
		}

		static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
		{
			foreach (var f in SerializedFields(src.GetType()))
				f.SetValue(dst, Remap(f.GetValue(src), map));
			if (src is Behaviour b) ((Behaviour)dst).enabled = b.enabled;
			dst.OnCloned();
		}

		static object Remap(object value, Dictionary<Object, Object> map)
		{
			if (value is Object o) return map.TryGetValue(o, out Object m) ? m : o;
			if (value is Array arr && typeof(Object).IsAssignableFrom(arr.GetType().GetElementType()))
			{
				var copy = (Array)arr.Clone();
				for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
				return copy;
			}
			if (value is IList list && value.GetType().IsGenericType && typeof(Object).IsAssignableFrom(value.GetType().GetGenericArguments()[0]))
			{
				var copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (var item in list) copy.Add(Remap(item, map));
				return copy;
			}
			// Reference-type values that are not engine objects, such as lists of plain values or
			// instances of serializable classes, stay shared between original and clone here,
			// while Unity's Instantiate gives the clone its own copy.
			return value;
		}

		// ---- coroutines ----

		class Routine
		{
			public MonoBehaviour owner;
			public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
			public float resumeAt;
			public int resumeFrame;
			public Coroutine waitFor;
			public Coroutine handle = new Coroutine();
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator e)
		{
			var r = new Routine { owner = owner };
			r.stack.Push(e);
			Advance(r);
			if (!r.handle.m_Done) s_Routines.Add(r);
			return r.handle;
		}

		static void Advance(Routine r)
		{
			while (r.stack.Count > 0)
			{
				IEnumerator top = r.stack.Peek();
				if (!top.MoveNext()) { r.stack.Pop(); continue; }
				object y = top.Current;
				r.resumeFrame = FrameCount + 1;
				r.resumeAt = 0;
				r.waitFor = null;
				if (y is WaitForSeconds w) r.resumeAt = Time.time + w.m_Seconds;
				else if (y is IEnumerator nested) { r.stack.Push(nested); continue; }
				else if (y is Coroutine c) r.waitFor = c;
				return;
			}
			r.handle.m_Done = true;
		}

		static void RunRoutines()
		{
			foreach (var r in s_Routines.ToList())
			{
				if (r.owner == null || !r.owner.gameObject.activeInHierarchy) { s_Routines.Remove(r); continue; }
				if (FrameCount < r.resumeFrame || Time.time < r.resumeAt - 1e-5f || (r.waitFor != null && !r.waitFor.m_Done)) continue;
				Advance(r);
				if (r.handle.m_Done) s_Routines.Remove(r);
			}
		}

		// ---- driver input ----

		public static void SetMouse(bool pressed, Vector3 position) { Input.s_MouseDown = pressed; Input.s_MousePosition = position; }
		public static void PressKey(KeyCode key) { Input.s_KeysDown.Add(key); }
	}
}
