using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Friends' per-level best scores from the score server, keyed by Facebook id (index = level - 1).
/// OnSynScoreSuccessNotifictation is posted when a fetch ends.
/// </summary>
public class SynDataHandler : MonoBehaviour {

    public static SynDataHandler instance = null;

    public Dictionary<string, List<int>> friendScores = new Dictionary<string, List<int>>();

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// The first id is the player's own; the others are friends. Only friends are kept.
    /// </summary>
    public void FetchScores(List<string> fbids)
    {
        ScoreServer.FetchScores(fbids, (Dictionary<string, List<int>> scores) => {
            friendScores.Clear();
            foreach (KeyValuePair<string, List<int>> pair in scores)
            {
                if (pair.Key != fbids[0])
                    friendScores[pair.Key] = pair.Value;
            }
            NotificationCenter.defaultCenter.PostNotification(this, "OnSynScoreSuccessNotifictation");
        });
    }

    public void Clear()
    {
        friendScores.Clear();
    }
}
