/// <summary>
/// How the level map was entered, which decides what it plays on arrival.
/// </summary>
public enum EnterSelectLevel {
    None,
    PassNewLevel,
    MoreStars,
    Retry,
}

/// <summary>
/// State carried between scenes while the game runs.
/// </summary>
public class RamData {

    // The level being played, 1-based, or 901 and up for a climb level.
    public static int level = 1;
    public static EnterSelectLevel enterSelectLevel = EnterSelectLevel.None;
    // Stars of the best score before the level was played.
    public static int lastBestStarCount = 0;
    public static bool m_bClimbFlag = false;
}
