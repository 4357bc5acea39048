using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game as the Player does, with its own saved data and Facebook graph.</summary>
static class Game
{
	public static Session Start(string graph = null, bool keepPrefs = false)
	{
		string dir = Path.Combine(Path.GetTempPath(), "match3-tests-" + Environment.ProcessId);
		Directory.CreateDirectory(dir);
		string prefs = Path.Combine(dir, "prefs.json");
		if (!keepPrefs)
		{
			File.Delete(prefs);
			File.Delete(Path.Combine(dir, "fbsession.txt"));
		}
		Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", prefs);
		string graphFile = Path.Combine(dir, "graph.json");
		File.WriteAllText(graphFile, graph ?? "{}");
		Environment.SetEnvironmentVariable("FB_GRAPH_FILE", graphFile);
		UnityEngine.Debug.writer = TextWriter.Null;
		// What a new process starts with.
		PopPanel.popPanels.Clear();
		typeof(PopPanel).GetField("m_strCurPopPanelName", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, "");
		PopPanelCache.m_bInitedFlag = false;
		EffectCache.m_bInitedFlag = false;
		RamData.level = 1;
		RamData.enterSelectLevel = EnterSelectLevel.None;
		RamData.lastBestStarCount = 0;
		RamData.m_bClimbFlag = false;
		return new Session();
	}

	/// <summary>Starts the game, lets the test set the saved data, and enters the map as a guest.</summary>
	public static Session Map(Action setUp = null, string graph = null)
	{
		var s = Start(graph);
		setUp?.Invoke();
		s.Execute(graph == null ? "call OnGuestBtnClicked" : "call OnFbBtnClicked");
		s.Execute("wait 0.5");
		s.Changes();
		return s;
	}

	public const string Friends = @"{ ""me"": {""id"": ""1000"", ""name"": ""Me""},
		""friends"": [ {""id"": ""2001"", ""name"": ""Ann"", ""scores"": [3200, 4100]}, {""id"": ""2002"", ""name"": ""Bob"", ""scores"": [900]} ],
		""requests"": [ {""id"": ""r1"", ""to"": ""1000"", ""from"": {""id"": ""2001"", ""name"": ""Ann""}, ""message"": ""a heart"", ""data"": ""{\""fb_send_heart\"": 1}""},
		                {""id"": ""r2"", ""to"": ""1000"", ""from"": {""id"": ""2002"", ""name"": ""Bob""}, ""message"": ""hi"", ""data"": ""{\""other\"": 1}""} ] }";

	/// <summary>The object on screen whose path ends with the given one.</summary>
	public static GameObject Find(string path)
	{
		return Engine.Roots.SelectMany(Engine.WalkAll)
			.LastOrDefault(go => Session.PathOf(go) == path || Session.PathOf(go).EndsWith("/" + path));
	}

	public static string Text(string path)
	{
		return Engine.ComponentsOf(Find(path)).OfType<UnityEngine.UI.Text>().Single().text;
	}

	public static T Script<T>() where T : Component
	{
		return Engine.Roots.SelectMany(Engine.WalkAll).SelectMany(Engine.ComponentsOf).OfType<T>().LastOrDefault();
	}
}

/// <summary>Counts the notifications of one name, as a script of the game observing it would.</summary>
class Listener : MonoBehaviour
{
	public int count;
	public NotificationCenter.Notification last;
	public void OnFBLogoutNotifictation() { count++; }
	public void OnAvatarNotifictation(NotificationCenter.Notification n) { count++; last = n; }
}

/// <summary>Plays levels as the start panel does.</summary>
static class Levels
{
	/// <summary>Enters the map, then the level, and waits until its board is ready (preview over).</summary>
	public static Session Play(int level, float wait = 6, Action setUp = null)
	{
		var s = Game.Map(() => { DBHandler.instance.dailyReward = true; setUp?.Invoke(); });
		RamData.level = level;
		RamData.m_bClimbFlag = level > 900;
		PopPanel.popPanels.Clear();
		// The same board each run, as Play in PlayTests has: a lucky cascade can't end a level a test plays on.
		UnityEngine.Random.seed = 1;
		Application.LoadLevel("GameScene");
		s.Execute("wait " + wait);
		return s;
	}

	/// <summary>Replaces a level's file, until disposed, with one written as the level editor writes them: one map
	/// whose layers hold the given tags by row (row 0 first, "." for none; "tag@n" for a fall index n), with the layers the loader reads.
	/// A map over 9 cells a side is a big board, which the editor writes as a level of one sub-level, with a probability layer.</summary>
	public static IDisposable Write(int level, params (string layer, string[] rows)[] layers)
	{
		int height = layers[0].rows.Length, width = layers[0].rows[0].Split(' ').Length;
		var data = new LevelData { nVersion = 1, nLevelID = level, nMapSizex = width, nMapSizey = height };
		string[] needed = { "elem", "ice", "coc", "soda", "trans", "cookie", "netTerrain", "dir", "meta", "portal", "net", "bubble", "elemBear", "bear" };
		bool big = width > 9 || height > 9;
		// A big board's loader also reads its probability layer.
		if (big) needed = needed.Append("probability").ToArray();
		foreach (string name in needed.Concat(layers.Select(l => l.layer)).Distinct())
		{
			var layer = new LayerData { strLayerName = name };
			foreach (var l in layers.Where(l => l.layer == name))
				for (int row = 0; row < height; row++)
				{
					string[] tags = l.rows[row].Split(' ');
					for (int col = 0; col < width; col++)
						if (tags[col] != ".")
						{
							string[] tag = tags[col].Split('@');
							layer.listTileParam.Add(new TileParam { nRow = row, nCol = col, strTag = tag[0], nFallIndex = tag.Length > 1 ? int.Parse(tag[1]) : 0 });
						}
				}
			data.listLayerData.Add(layer);
		}
		string path = Path.Combine(Resources.root, "levels", Util.getLevelNamesByLevelID(level) + ".bytes");
		byte[] original = File.ReadAllBytes(path);
#pragma warning disable SYSLIB0011
		object content = big ? new LevelDataMultiLevel { nVersion = 1, nLevelID = level,
			listSubLevelData = { new SubLevelData { nMapSizex = width, nMapSizey = height, listLayerData = data.listLayerData } } } : data;
		using (var file = File.Create(path)) new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(file, content);
#pragma warning restore SYSLIB0011
		return new Restore(() => File.WriteAllBytes(path, original));
	}

	class Restore : IDisposable
	{
		readonly Action m_Action;
		public Restore(Action action) { m_Action = action; }
		public void Dispose() { m_Action(); }
	}
}
