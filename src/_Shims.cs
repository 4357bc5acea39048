// Stand-ins for classes the lead is writing on main (DBHandler, RamData, Util, Config's map side, PopPanel and the
// panels, TargetInfo, the two loaders), so that the board compiles and loads a level meanwhile. Deleted at merge:
// the game-side members here then move into the real files (see NEEDS.md).
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class Config {

    public const bool RELEASE_VERSION = true;
    public const bool EMILYFLAG = false;

    public static readonly string[] GAMEITEM_KEY = { "booster1", "booster2", "booster3" };

    // Seconds the loading overlay stays up when a level opens.
    public const float LOADINGTIME = 1.0f;

    // Sorting layer of the tile layers whose name is not a sorting layer.
    public static Dictionary<string, string> SORTINGLAYERS = new Dictionary<string, string>() {
        { "dir", "meta" },
        { "noInit", "meta" },
        { "boardNum", "meta" },
        { "portal", "meta" },
        { "wheel", "meta" },
        { "probability", "elem" },
        { "nutInfo", "elem" },
        { "elemBear", "elem" },
    };

    public const float SWAPTIME = 0.2f;
    public const float FISHFLYTIME = 0.8f;
    public const bool SUPERFISHFLAG = false;
    public const float ELEMSCALE = 0.9f;
}

public enum EnterSelectLevel { None, PassNewLevel, MoreStars, Retry }

public class RamData {
    public static int level = 1;
    public static EnterSelectLevel enterSelectLevel = EnterSelectLevel.None;
    public static int lastBestStarCount = 0;
    public static bool m_bClimbFlag = false;
}

public class DBHandler {
    public static readonly DBHandler instance = new DBHandler();
    public bool musicOn
    {
        get { return PlayerPrefs.GetInt("musicOn", 1) == 1; }
        set { PlayerPrefs.SetInt("musicOn", value ? 1 : 0); }
    }
    public bool soundOn
    {
        get { return PlayerPrefs.GetInt("soundOn", 1) == 1; }
        set { PlayerPrefs.SetInt("soundOn", value ? 1 : 0); }
    }
    public int nClimbLevelLeft { get { return PlayerPrefs.GetInt("climbLevelLeft", 5); } }
    public int GetGameItemCount(string key) { return PlayerPrefs.GetInt("item_" + key, 0); }
    public void useGameItem(string key) { PlayerPrefs.SetInt("item_" + key, GetGameItemCount(key) - 1); }
    public void addOneLife() { }
    public int GetMaxPassedLevel() { return PlayerPrefs.GetInt("maxPassedLevel", 0); }
}

public class TargetInfo {
    public string key;
    public string targetImagePath;
    public int targetCount;
    public int collectCount;
}

public class PopPanel : MonoBehaviour {
    public static Stack<PopPanel> popPanels = new Stack<PopPanel>();
    public virtual void Back() { }
}

public class OutMoveScript : PopPanel {
    public static void CreateAndShow(Transform parent, List<TargetInfo> targetInfoList, bool bMiceRunAway) { }
}

public class LevelCompleteScript : PopPanel {
    public static void CreateAndShow(Transform parent, int starCount, int score) { }
}

public class QuitPanelScript : PopPanel {
    public static void CreateAndShow(Transform parent, bool bNoOperateFlag) { }
}

public class PurchaseItemScript : PopPanel {
    public static void CreateAndShow(Transform parent, string gameItemKey) { }
}

public class Util {

    public class FLURRYPARAM {
        public int nGameLevelID;
        public void reset() { nGameLevelID = 0; }
    }

    public static int GetSecondNow() { return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }

    // ---- game side ----

    public static void setFlurryInfo(string strEvent, FLURRYPARAM param)
    {
        CookieLog.Log("flurry: " + strEvent + " level " + param.nGameLevelID);
    }

    /// <summary>
    /// The level file's name under Resources/levels (or levels/OneLife5Levels for climb ids), without extension.
    /// </summary>
    public static string getLevelNamesByLevelID(int nLevelID)
    {
        return "level" + nLevelID;
    }

    // Levels that open with a walk-through: the rabbits, the bottles, the boosters, the jam and the bear.
    public static bool isNeedGuideInfo(int nLevel)
    {
        return nLevel == 1 || nLevel == 4 || nLevel == 6 || nLevel == 7 || nLevel == 10 || nLevel == 12 || nLevel == 15;
    }

    // The first level shows which way the pieces fall.
    public static bool isNeedDirTip(int nLevel)
    {
        return nLevel == 1;
    }

    // One background per five levels.
    public static string getInGameBackImage(int nLevel)
    {
        return "ui/ingame/background" + ((nLevel - 1) / 5 % 3 + 1);
    }

    public static int getLevelTipIndex()
    {
        return UnityEngine.Random.Range(0, 4);
    }

    // Boosters 1, 2 and 3 unlock at levels 6, 12 and 15.
    private static int[] BOOSTER_UNLOCK_LEVELS = { 6, 12, 15 };

    public static bool isBoosterUnlocked(int nBoosterNo)
    {
        int nReachedLevel = Math.Max(RamData.level, DBHandler.instance.GetMaxPassedLevel() + 1);
        return nReachedLevel >= BOOSTER_UNLOCK_LEVELS[nBoosterNo - 1];
    }

    // At most two nuts are on the board at once; nut2 does not drop.
    public static int getRefreshNutValue(int nLevelID, string strNutTag)
    {
        if (strNutTag == "nut1")
        {
            return 2;
        }
        return 0;
    }

    // The coloured pieces (elem1 to elem7 and their specials) are drawn a little smaller than their cell.
    public static bool isNeedScaleElem(string strTag)
    {
        return strTag.Length > 4 && strTag.StartsWith("elem") && (char.IsDigit(strTag[4]) || strTag[4] == '_');
    }
}

public class LEVELTARGETINFO {
    public bool bNet, bNetTerrain, bBear, bElemBear, bBottle, bCocBlack, bCocWhite, bIce, bCookie, bBalloon, bRainbowCake,
        bBubble, bJam, bNut1;
}

public class LevelTargetInfoLoader {

    private static LevelTargetInfoLoader m_instance = null;
    public Dictionary<int, LEVELTARGETINFO> m_mapLevelTargetInfos = new Dictionary<int, LEVELTARGETINFO>();

    // Shim data: the goal of each level, as the goal data file will give it.
    private static string[] SHIM_GOALS = { "bear", "ice", "ice", "bottle", "cookie", "coc", "jam", "net", "ice", "elemBear",
        "cookie", "blackcoc", "bubble", "nut1", "ice" };

    public static LevelTargetInfoLoader getInstance()
    {
        if (m_instance == null)
        {
            m_instance = new LevelTargetInfoLoader();
            for (int i = 0; i < SHIM_GOALS.Length; i++)
            {
                LEVELTARGETINFO info = new LEVELTARGETINFO();
                string goal = SHIM_GOALS[i];
                info.bNet = goal == "net"; info.bNetTerrain = goal == "netTerrain"; info.bBear = goal == "bear";
                info.bElemBear = goal == "elemBear"; info.bBottle = goal == "bottle"; info.bCocBlack = goal == "blackcoc";
                info.bCocWhite = goal == "coc"; info.bIce = goal == "ice"; info.bCookie = goal == "cookie";
                info.bBalloon = goal == "balloon"; info.bRainbowCake = goal == "rainbowcake"; info.bBubble = goal == "bubble";
                info.bJam = goal == "jam"; info.bNut1 = goal == "nut1";
                m_instance.m_mapLevelTargetInfos[i + 1] = info;
            }
        }
        return m_instance;
    }

    // ---- game side ----

    /// <summary>
    /// The goal key a tile tag counts for ("coc1" gives "coc", "elem3_bottle" gives "bottle"), or an empty string. A
    /// key gives itself.
    /// </summary>
    public string getTargetKeyByTag(string strTag)
    {
        if (strTag == "elemBear") return "elemBear";
        if (strTag.Contains("bear")) return "bear";
        if (strTag == "bottle" || strTag.Contains("_bottle")) return "bottle";
        if (strTag == "blackcoc") return "blackcoc";
        if (strTag.StartsWith("coc")) return "coc";
        if (strTag.StartsWith("netTerrain")) return "netTerrain";
        if (strTag.StartsWith("net")) return "net";
        if (strTag.StartsWith("ice")) return "ice";
        if (strTag.StartsWith("cookie")) return "cookie";
        if (strTag.StartsWith("balloon")) return "balloon";
        if (strTag.StartsWith("rainbowcake")) return "rainbowcake";
        if (strTag.StartsWith("bubble")) return "bubble";
        if (strTag == "jam") return "jam";
        if (strTag == "nut1") return "nut1";
        return string.Empty;
    }

    /// <summary>
    /// The level's goal keys, in the order the goals are counted. Empty for a level with no goal data.
    /// </summary>
    public List<string> getTargetKeysByLevelID(int nLevelID)
    {
        List<string> keys = new List<string>();
        if (!m_mapLevelTargetInfos.ContainsKey(nLevelID))
        {
            return keys;
        }
        LEVELTARGETINFO info = m_mapLevelTargetInfos[nLevelID];
        if (info.bNet) keys.Add("net");
        if (info.bNetTerrain) keys.Add("netTerrain");
        if (info.bBear) keys.Add("bear");
        if (info.bElemBear) keys.Add("elemBear");
        if (info.bBottle) keys.Add("bottle");
        if (info.bCocBlack) keys.Add("blackcoc");
        if (info.bCocWhite) keys.Add("coc");
        if (info.bIce) keys.Add("ice");
        if (info.bCookie) keys.Add("cookie");
        if (info.bBalloon) keys.Add("balloon");
        if (info.bRainbowCake) keys.Add("rainbowcake");
        if (info.bBubble) keys.Add("bubble");
        if (info.bJam) keys.Add("jam");
        if (info.bNut1) keys.Add("nut1");
        return keys;
    }

    // True when the tag (or key) is one of the level's goals.
    public bool isLevelTargetType(int nLevelID, string strTag)
    {
        string key = getTargetKeyByTag(strTag);
        return key != string.Empty && getTargetKeysByLevelID(nLevelID).Contains(key);
    }

    // A goal that lives on the elem layer: bottles, balloons, rainbow cakes or nuts.
    public bool hasElemLayerTarget(int nLevelID)
    {
        return isLevelTargetType(nLevelID, "bottle") || isLevelTargetType(nLevelID, "balloon")
            || isLevelTargetType(nLevelID, "rainbowcake") || isLevelTargetType(nLevelID, "nut1");
    }

    public bool isJamLevel(int nLevelID)
    {
        return isLevelTargetType(nLevelID, "jam");
    }

    // Coc levels have no score ring.
    public bool isCocLevel(int nLevelID)
    {
        return isLevelTargetType(nLevelID, "blackcoc") || isLevelTargetType(nLevelID, "coc");
    }
}

public class LEVELDROPPARAM {
    public int nMoves;
    public int[] nElemProb = new int[7];     // drop chance of elem1..elem7, out of 10000
    public float fBottleProb;                 // chance that a new piece is a bottle, 0..1
    public int[] nStarScore = new int[3];     // score of each star
}

public class LevelDropParamLoader {

    private static LevelDropParamLoader m_instance = null;
    public Dictionary<int, LEVELDROPPARAM> m_mapLevelDropParams = new Dictionary<int, LEVELDROPPARAM>();

    // Shim data: moves, colours, bottle chance of each level.
    private static int[] SHIM_MOVES = { 20, 20, 25, 25, 25, 25, 25, 25, 30, 25, 30, 25, 25, 25, 30 };
    private static int[] SHIM_COLORS = { 4, 4, 4, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 6 };

    public static LevelDropParamLoader getInstance()
    {
        if (m_instance == null)
        {
            m_instance = new LevelDropParamLoader();
            for (int i = 0; i < SHIM_MOVES.Length; i++)
            {
                LEVELDROPPARAM param = new LEVELDROPPARAM();
                param.nMoves = SHIM_MOVES[i];
                for (int c = 0; c < SHIM_COLORS[i]; c++)
                {
                    param.nElemProb[c] = 10000 / SHIM_COLORS[i];
                }
                param.fBottleProb = i + 1 == 4 ? 0.1f : 0f;
                param.nStarScore = new int[] { 1000 + 100 * i, 2000 + 200 * i, 3000 + 300 * i };
                m_instance.m_mapLevelDropParams[i + 1] = param;
            }
        }
        return m_instance;
    }

    // ---- game side ----

    // Cumulative drop thresholds of elem1..elem7 out of 10000 for the level being played.
    public float[] m_runTimeBaseDropElemProbRange = new float[7];

    public LEVELDROPPARAM getDropParamByLevelID(int nLevelID)
    {
        if (!m_mapLevelDropParams.ContainsKey(nLevelID))
        {
            return null;
        }
        return m_mapLevelDropParams[nLevelID];
    }

    /// <summary>
    /// Sets the drop thresholds for the level. The last colour it drops reaches 10000, so every roll finds one.
    /// </summary>
    public void initBaseDropElemProp(int nLevelID)
    {
        LEVELDROPPARAM param = getDropParamByLevelID(nLevelID);
        float fSum = 0;
        int nLast = 0;
        for (int i = 0; i < 7; i++)
        {
            fSum += param.nElemProb[i];
            m_runTimeBaseDropElemProbRange[i] = fSum;
            if (param.nElemProb[i] > 0)
            {
                nLast = i;
            }
        }
        for (int i = nLast; i < 7; i++)
        {
            m_runTimeBaseDropElemProbRange[i] = 10000;
        }
    }

    // A colour the level drops, by its drop chance ("elem3").
    public string getCustomBaseDropTag(int nLevelID)
    {
        int nRandom = UnityEngine.Random.Range(0, 10000 + 1);
        for (int i = 0; i < 7; i++)
        {
            if (nRandom <= m_runTimeBaseDropElemProbRange[i])
            {
                return "elem" + (i + 1);
            }
        }
        return "elem1";
    }

    public float getBottleProbByLevelID(int nLevelID)
    {
        LEVELDROPPARAM param = getDropParamByLevelID(nLevelID);
        if (param == null)
        {
            return 0;
        }
        return param.fBottleProb;
    }

    // Where star 1..3 sits on the score bar: its score over the third star's.
    public float getCurLevelStarsPercent(int nLevelID, int nStar)
    {
        LEVELDROPPARAM param = getDropParamByLevelID(nLevelID);
        if (param == null)
        {
            return nStar / 3.0f;
        }
        return param.nStarScore[nStar - 1] / (float)param.nStarScore[2];
    }
}
