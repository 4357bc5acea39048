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
		string dir = Path.Combine(Path.GetTempPath(), "match3-tests");
		Directory.CreateDirectory(dir);
		string prefs = Path.Combine(dir, "prefs.json");
		if (!keepPrefs) File.Delete(prefs);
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
