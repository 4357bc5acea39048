// Stand-in for the game's score server: answers friends' per-level scores from the Facebook graph file (FB_GRAPH_FILE); no network.
using System;
using System.Collections.Generic;
using Facebook.Unity;

public static class ScoreServer {
	/// <summary>Answers on the next frame, as a server would, with id → per-level best scores (index = level-1) for each id that is a friend
	/// with scores in the graph; other ids are left out.</summary>
	public static void FetchScores(List<string> fbids, Action<Dictionary<string, List<int>>> onDone) {
		if (!Graph.Loaded) Graph.Load();
		var scores = new Dictionary<string, List<int>>();
		foreach (string id in fbids) {
			Person friend = Graph.Friends.Find(f => f.Id == id);
			if (friend != null && friend.Scores != null) scores[id] = new List<int>(friend.Scores);
		}
		UnityStandIn.Engine.Later(() => onDone?.Invoke(scores));
	}
}
