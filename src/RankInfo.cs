/// <summary>
/// A player's score on one level, for the friends' ranking.
/// </summary>
public class RankInfo {
    public string fbid;
    public int score;
}
