using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;

/// <summary>
/// Runs the commands a player gives, one a line, and tells what changed on screen: the active scene, the open
/// panels (bottom first), objects shown or hidden, and the texts that changed.
/// </summary>
public class Session
{
	public const float FrameTime = 1f / 30;
	const float AfterCommand = 0.2f;

	Dictionary<string, string> m_Texts = new Dictionary<string, string>();
	Dictionary<GameObject, bool> m_Active = new Dictionary<GameObject, bool>();
	string m_Scene;
	string m_Panels = "";

	public Session()
	{
		Boot.Start();
	}

	/// <summary>What is on screen now, as lines; the first call tells everything, later calls what changed.</summary>
	public string Changes()
	{
		var sb = new StringBuilder();
		if (m_Scene != Engine.ActiveScene)
		{
			m_Scene = Engine.ActiveScene;
			sb.AppendLine("scene " + m_Scene);
		}
		string panels = string.Join(" > ", PopPanel.popPanels.Reverse().Select(p => p.GetType().Name));
		if (panels != m_Panels)
		{
			m_Panels = panels;
			sb.AppendLine("panels " + (panels == "" ? "(none)" : panels));
		}
		var texts = new Dictionary<string, string>();
		var active = new Dictionary<GameObject, bool>();
		foreach (var root in Engine.Roots)
			foreach (var go in Engine.WalkAll(root))
			{
				active[go] = go.activeSelf;
				if (m_Active.TryGetValue(go, out bool was) && was != go.activeSelf && go.transform.parent != null && go.transform.parent.gameObject.activeInHierarchy)
					sb.AppendLine((go.activeSelf ? "show " : "hide ") + PathOf(go));
				var text = go.activeInHierarchy ? Engine.ComponentsOf(go).OfType<Text>().FirstOrDefault() : null;
				if (text == null || text.text == "") continue;
				string path = PathOf(go);
				texts[path] = text.text;
				if (!m_Texts.TryGetValue(path, out string old) || old != text.text)
					sb.AppendLine("text " + path + " = " + text.text.Replace("\n", "\\n"));
			}
		m_Texts = texts;
		m_Active = active;
		return sb.ToString();
	}

	public static string PathOf(GameObject go)
	{
		string path = go.name;
		for (Transform t = go.transform.parent; t != null; t = t.parent) path = t.name + "/" + path;
		return path;
	}

	static IEnumerable<GameObject> ActiveObjects()
	{
		foreach (var root in Engine.Roots.ToList())
			foreach (var go in Engine.WalkAll(root))
				if (go.activeInHierarchy) yield return go;
	}

	/// <summary>Runs one command and the frames after it; returns what changed, or an error line.</summary>
	public string Execute(string line)
	{
		string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) return "";
		// Only the command's own words give the usage line; the game's exceptions show as themselves.
		string W(int i) => i < words.Length ? words[i] : throw new PlayerException("usage: " + line);
		float N(int i) => float.TryParse(W(i), NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : throw new PlayerException("usage: " + line);
		try
		{
			switch (words[0])
			{
				case "call": Call(W(1), words.Length > 2 ? string.Join(" ", words.Skip(2)) : null); break;
				case "click": Click(string.Join(" ", words.Skip(1))); break;
				case "drag":
					Engine.SetMouse(true, new Vector3(N(1), N(2), 0)); Engine.Step(FrameTime);
					Engine.SetMouse(true, new Vector3(N(3), N(4), 0)); Engine.Step(FrameTime);
					Engine.SetMouse(false, new Vector3(N(3), N(4), 0)); break;
				case "tap":
					Engine.SetMouse(true, new Vector3(N(1), N(2), 0)); Engine.Step(FrameTime);
					Engine.SetMouse(false, new Vector3(N(1), N(2), 0)); break;
				case "key": Engine.PressKey(Enum.TryParse(W(1), out KeyCode key) ? key : throw new PlayerException("usage: " + line)); break;
				case "wait": Engine.Run(N(1), FrameTime); break;
				case "board": return Board();
				default: return "unknown command: " + words[0] + "\n";
			}
			Engine.Run(AfterCommand, FrameTime);
		}
		catch (PlayerException e)
		{
			return e.Message + "\n";
		}
		return Changes();
	}

	/// <summary>The current board's elements by row, top row first, each row with the world y of its cells and the
	/// columns with their world x; "." is an empty cell.</summary>
	static string Board()
	{
		TileMap map = LevelDataMapUtil.instance == null ? null : LevelDataMapUtil.instance.m_curTileMap;
		if (map == null) throw new PlayerException("no board on screen");
		SODA.SodaUtil.InitTileMapInstance(map);
		int width = (int)map.MapSize.x, height = (int)map.MapSize.y;
		Tile[] tiles = map.m_dictTileLayers["elem"].Tiles;
		var sb = new StringBuilder("x:");
		for (int col = 0; col < width; col++)
			sb.Append(' ').Append(SODA.SodaUtil.GetGridIndexPosInWorldSpace(new Vector2(col, 0)).x.ToString("0.##", CultureInfo.InvariantCulture));
		sb.AppendLine();
		for (int row = height - 1; row >= 0; row--)
		{
			sb.Append("y=" + SODA.SodaUtil.GetGridIndexPosInWorldSpace(new Vector2(0, row)).y.ToString("0.##", CultureInfo.InvariantCulture) + ":");
			for (int col = 0; col < width; col++)
			{
				Tile tile = tiles[row * width + col];
				sb.Append(' ').Append(tile == null ? "." : tile.m_strTag);
			}
			sb.AppendLine();
		}
		return sb.ToString();
	}

	class PlayerException : Exception { public PlayerException(string m) : base(m) { } }

	/// <summary>Calls a public handler, as a button wired in the scene or an animation event would. OBJECT names the
	/// object or the script; with none, the newest script that has the handler takes it.</summary>
	static void Call(string target, string arg)
	{
		string obj = null, method = target;
		int dot = target.LastIndexOf('.');
		if (dot > 0) { obj = target.Substring(0, dot); method = target.Substring(dot + 1); }
		MonoBehaviour found = null;
		MethodInfo info = null;
		foreach (var go in ActiveObjects())
			foreach (var mb in Engine.ComponentsOf(go).OfType<MonoBehaviour>())
			{
				if (obj != null && go.name != obj && mb.GetType().Name != obj) continue;
				var m = mb.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
					.FirstOrDefault(x => x.Name == method && x.GetParameters().Length == (arg == null ? 0 : 1));
				if (m != null) { found = mb; info = m; }
			}
		if (found == null) throw new PlayerException("no script on screen has " + target);
		info.Invoke(found, arg == null ? null : new object[] { arg });
	}

	static void Click(string path)
	{
		GameObject found = null;
		foreach (var go in ActiveObjects())
		{
			string p = PathOf(go);
			if (p == path || p.EndsWith("/" + path)) found = go;
		}
		Button button = found == null ? null : Engine.ComponentsOf(found).OfType<Button>().FirstOrDefault();
		if (button == null) throw new PlayerException("no button on screen at " + path);
		if (!button.enabled) throw new PlayerException("button " + path + " is disabled");
		button.onClick.Invoke();
	}
}
