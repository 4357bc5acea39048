// Stand-in for Unity's services: Time (game time that the frame step advances), Debug (writes to standard error),
// Resources (files under the Resources folder beside the program; art is a blank placeholder), Application,
// Input (set by whoever drives the frames), PlayerPrefs (kept in a JSON file whose path PLAYERPREFS_FILE gives),
// Camera (screen units are world units), WWW (no network: a blank texture) and the Android bridge (does nothing).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityStandIn;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float timeScale { get; set; } = 1;
		internal static void Advance(float seconds) { deltaTime = seconds * timeScale; time += deltaTime; }
		internal static void Reset() { time = 0; deltaTime = 0; timeScale = 1; }
	}

	public static class Debug
	{
		public static TextWriter writer = Console.Error;
		public static void Log(object message) { writer.WriteLine(message); }
		public static void LogError(object message) { writer.WriteLine("Error: " + message); }
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
		public static string root = Path.Combine(AppContext.BaseDirectory, "Resources");

		internal static void Reset() { s_Cache.Clear(); }

		internal static Object Blank(Type type, string name)
		{
			var o = (Object)Activator.CreateInstance(type, true);
			o.name = name;
			return o;
		}

		static string FindFile(string path)
		{
			string dir = Path.Combine(root, Path.GetDirectoryName(path) ?? "");
			string file = Path.GetFileName(path);
			if (!Directory.Exists(dir)) return null;
			return Directory.GetFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == file).OrderBy(f => f).FirstOrDefault();
		}

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		/// <summary>Untyped: the data file at that path, or, for the materials folder, a blank material.</summary>
		public static Object Load(string path)
		{
			if (FindFile(path) != null) return Load(path, typeof(TextAsset));
			return path.StartsWith("Materials/") ? Load(path, typeof(Material)) : null;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			string key = systemTypeInstance.FullName + ":" + path;
			if (s_Cache.TryGetValue(key, out Object cached) && cached != null) return cached;
			string name = path.Substring(path.LastIndexOf('/') + 1);
			Object result;
			if (systemTypeInstance == typeof(TextAsset))
			{
				string file = FindFile(path);
				result = file == null ? null : new TextAsset(File.ReadAllBytes(file)) { name = name };
			}
			else if (typeof(ScriptableObject).IsAssignableFrom(systemTypeInstance))
			{
				string file = FindFile(path);
				if (file == null) return null;
				result = (Object)JsonSerializer.Deserialize(File.ReadAllText(file), systemTypeInstance,
					new JsonSerializerOptions { IncludeFields = true });
				result.name = name;
			}
			else if (systemTypeInstance == typeof(GameObject)) result = new GameObject(name, true, true, null);
			else result = Blank(systemTypeInstance, name);
			s_Cache[key] = result;
			return result;
		}
	}

	public enum RuntimePlatform { LinuxPlayer, Android }

	public static class Application
	{
		/// <summary>
		/// Always LinuxPlayer in this stub, whereas Unity reports the platform the player is
		/// running on.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static void LoadLevel(string name) { Engine.LoadLevel(name); }
		/// <summary>
		/// Only records the URL in Engine.OpenedURLs; Unity hands it to the system to open.
		/// </summary>
		public static void OpenURL(string url) { Engine.OpenedURLs.Add(url); }
		/// <summary>
		/// Only sets Engine.QuitRequested; Unity closes the running player.
		/// </summary>
		public static void Quit() { Engine.QuitRequested = true; }
	}

	public enum KeyCode { None = 0, Escape = 27 }

	public struct Touch
	{
		public Vector2 position { get; set; }
	}

	public static class Input
	{
		internal static bool s_MouseDown;
		internal static Vector3 s_MousePosition;
		internal static readonly HashSet<KeyCode> s_KeysDown = new HashSet<KeyCode>();

		public static Vector3 mousePosition { get { return s_MousePosition; } }
		/// <summary>
		/// Only button 0 can read as held in this stub; Unity also reports the right (1) and middle
		/// (2) buttons.
		/// </summary>
		public static bool GetMouseButton(int button) { return button == 0 && s_MouseDown; }
		public static bool GetKeyDown(KeyCode key) { return s_KeysDown.Contains(key); }
		/// <summary>
		/// Always 0 here, and touches is always empty; Unity counts the fingers on a touch screen.
		/// </summary>
		public static int touchCount { get { return 0; } }
		public static Touch[] touches { get { return new Touch[0]; } }

		internal static void EndFrame() { s_KeysDown.Clear(); }
		internal static void Reset() { s_MouseDown = false; s_MousePosition = Vector3.zero; s_KeysDown.Clear(); }
	}

	public static class PlayerPrefs
	{
		class Store
		{
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
		}
		static Store s_Store;

		internal static string FilePath
		{
			get { return Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? Path.Combine(Directory.GetCurrentDirectory(), "playerprefs.json"); }
		}

		static Store Data
		{
			get
			{
				if (s_Store == null)
					s_Store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : new Store();
				return s_Store;
			}
		}

		internal static void Reload() { s_Store = null; }
		public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Data)); }

		public static int GetInt(string key, int defaultValue = 0) { return Data.ints.TryGetValue(key, out int v) ? v : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { return Data.strings.TryGetValue(key, out string v) ? v : defaultValue; }
		/// <summary>
		/// Each set writes the whole store to the file at once; Unity keeps changes in memory until
		/// Save is called or the application quits.
		/// </summary>
		public static void SetInt(string key, int value) { Data.ints[key] = value; Save(); }
		public static void SetString(string key, string value) { Data.strings[key] = value; Save(); }
		public static void DeleteAll() { s_Store = new Store(); Save(); }
	}

	public class Camera : Behaviour
	{
		public static Camera main
		{
			get
			{
				foreach (var root in Engine.Roots)
					foreach (var go in Engine.Walk(root, false))
						if (go.tag == "MainCamera" && go.FindComponent(typeof(Camera)) is Camera c) return c;
				return null;
			}
		}
		public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
	}

	public sealed class WWW : IDisposable
	{
		readonly string m_Url;
		public WWW(string url) { m_Url = url; }
		public Texture2D texture { get { return new Texture2D { name = m_Url }; } }
		public string error { get { return null; } }
		public void Dispose() { }
	}

	public class AndroidJavaObject : IDisposable
	{
		public void Dispose() { }
		public FieldType GetStatic<FieldType>(string fieldName) { return default(FieldType); }
		public void Call(string methodName, params object[] args) { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) { }
	}
}
