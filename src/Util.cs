using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Small helpers shared by the scenes.
/// </summary>
public class Util {

    /// <summary>
    /// The clock in whole seconds (Unix time).
    /// </summary>
    public static int GetSecondNow()
    {
        return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }

    public class FLURRYPARAM {
        public int nGameLevelID;

        public void reset()
        {
            nGameLevelID = 0;
        }
    }

    /// <summary>
    /// Analytics: only logged.
    /// </summary>
    public static void setFlurryInfo(string eventName, FLURRYPARAM param)
    {
        CookieLog.Log("flurry: " + eventName + " level " + param.nGameLevelID);
    }

    /// <summary>
    /// The level file's name under Resources/levels (or levels/OneLife5Levels for climb ids), without extension.
    /// </summary>
    public static string getLevelNamesByLevelID(int levelId)
    {
        return "level" + levelId;
    }

    /// <summary>
    /// Levels that open with a walk-through: the rabbits, the bottles, the three boosters, the jam and the bear.
    /// </summary>
    public static bool isNeedGuideInfo(int level)
    {
        return level == 1 || level == 4 || level == 6 || level == 7 || level == 10 || level == 12 || level == 15;
    }

    /// <summary>
    /// The first level shows which way the pieces fall.
    /// </summary>
    public static bool isNeedDirTip(int level)
    {
        return level == 1;
    }

    /// <summary>
    /// The game scene's background: one per five levels, three in turn.
    /// </summary>
    public static string getInGameBackImage(int level)
    {
        return "ui/ingame/background" + ((level - 1) / 5 % 3 + 1);
    }

    /// <summary>
    /// Which of the four loading tips shows.
    /// </summary>
    public static int getLevelTipIndex()
    {
        return UnityEngine.Random.Range(0, 4);
    }

    // Boosters 1, 2 and 3 unlock at these levels.
    private static readonly int[] BOOSTER_UNLOCK_LEVELS = { 6, 12, 15 };

    /// <summary>
    /// boosterNo is 1-based. A booster counts as unlocked on its own level and on every level after it that the
    /// player has reached.
    /// </summary>
    public static bool isBoosterUnlocked(int boosterNo)
    {
        int reachedLevel = Math.Max(RamData.level, DBHandler.instance.GetMaxPassedLevel() + 1);
        return reachedLevel >= BOOSTER_UNLOCK_LEVELS[boosterNo - 1];
    }

    /// <summary>
    /// How many nuts may be on the board at once: two nut1, no nut2.
    /// </summary>
    public static int getRefreshNutValue(int levelId, string nutTag)
    {
        if (nutTag == "nut1")
        {
            return 2;
        }
        return 0;
    }

    /// <summary>
    /// The coloured pieces (elem1 to elem7, their specials, bottles and the colour bomb elem_5) are drawn a little
    /// smaller than their cell.
    /// </summary>
    public static bool isNeedScaleElem(string tileTag)
    {
        return tileTag.Length > 4 && tileTag.StartsWith("elem") && (char.IsDigit(tileTag[4]) || tileTag[4] == '_');
    }

    /// <summary>
    /// Pages of a level's walk-through panel.
    /// </summary>
    public static int getGuidCount(int level)
    {
        return 1;
    }

    /// <summary>
    /// How many guide steps a level has: levels 2 to 5 show two, levels 1, 6 and 7 one.
    /// </summary>
    public static int getGuide2Count(int level)
    {
        if (level >= 2 && level <= 5)
        {
            return 2;
        }
        return level == 1 || level == 6 || level == 7 ? 1 : 0;
    }

    /// <summary>
    /// The prefab of a level's guide step.
    /// </summary>
    public static string getGuide2PanelPath(int level, int guide2Index)
    {
        return "prefabs/guide/guide" + level + "_" + guide2Index;
    }

    /// <summary>
    /// Where the guide's hand points: the middle tile of the step's guide mask on the board; the centre when the
    /// level has none.
    /// </summary>
    public static Vector2 getGuideHandPos(int level, int guide2Index)
    {
        List<Tile> maskTiles;
        if (!LevelDataMapUtil.instance.m_mapGuideMaskTiles.TryGetValue("guideMask" + guide2Index, out maskTiles))
        {
            return Vector2.zero;
        }
        return maskTiles[maskTiles.Count / 2].transform.position;
    }

    /// <summary>
    /// The guide's text: two cells above its hand.
    /// </summary>
    public static Vector2 getGuideInfoPos(int level, int guide2Index)
    {
        return getGuideHandPos(level, guide2Index) + new Vector2(0, 2);
    }
}
