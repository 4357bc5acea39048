using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Which goals a level has. Only the first goal set, in the order of the fields, is counted in game.
/// </summary>
public class LEVELTARGETINFO {
    public bool bNet;
    public bool bNetTerrain;
    public bool bBear;
    public bool bElemBear;
    public bool bBottle;
    public bool bCocBlack;
    public bool bCocWhite;
    public bool bIce;
    public bool bCookie;
    public bool bBalloon;
    public bool bRainbowCake;
    public bool bBubble;
    public bool bJam;
    public bool bNut1;

    // The goals as read, with their counts.
    public List<TargetInfo> targets = new List<TargetInfo>();
}

/// <summary>
/// Reads the levels' goals from Resources/data/LevelTargetInfo: a line per level, "level key:count ...".
/// </summary>
public class LevelTargetInfoLoader {

    private static LevelTargetInfoLoader mInstance = null;

    public Dictionary<int, LEVELTARGETINFO> m_mapLevelTargetInfos = new Dictionary<int, LEVELTARGETINFO>();

    public static LevelTargetInfoLoader getInstance()
    {
        if (mInstance == null)
        {
            mInstance = new LevelTargetInfoLoader();
            mInstance.load();
        }
        return mInstance;
    }

    private void load()
    {
        TextAsset data = Resources.Load<TextAsset>("data/LevelTargetInfo");
        foreach (string line in data.text.Split('\n'))
        {
            string[] words = line.Trim().Split(new char[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);
            if (words.Length < 2 || words[0].StartsWith("#"))
                continue;

            LEVELTARGETINFO info = new LEVELTARGETINFO();
            for (int i = 1; i < words.Length; i++)
            {
                string[] pair = words[i].Split(':');
                TargetInfo target = new TargetInfo();
                target.key = pair[0];
                target.targetCount = int.Parse(pair[1]);
                target.targetImagePath = "ui/icon/" + getTargetIconName(target.key) + "_target";
                info.targets.Add(target);
                setFlag(info, target.key);
            }
            m_mapLevelTargetInfos[int.Parse(words[0])] = info;
        }
    }

    // The goal icons the game scene shows.
    private static string getTargetIconName(string key)
    {
        switch (key)
        {
            case "net": return "irontrap";
            case "netTerrain": return "bubblegum";
            case "bear": return "rabbit";
            case "elemBear": return "elembear";
            case "coc": return "whitecoc";
            case "cookie": return "box";
            default: return key;
        }
    }

    private static void setFlag(LEVELTARGETINFO info, string key)
    {
        switch (key)
        {
            case "net": info.bNet = true; break;
            case "netTerrain": info.bNetTerrain = true; break;
            case "bear": info.bBear = true; break;
            case "elemBear": info.bElemBear = true; break;
            case "bottle": info.bBottle = true; break;
            case "blackcoc": info.bCocBlack = true; break;
            case "coc": info.bCocWhite = true; break;
            case "ice": info.bIce = true; break;
            case "cookie": info.bCookie = true; break;
            case "balloon": info.bBalloon = true; break;
            case "rainbowcake": info.bRainbowCake = true; break;
            case "bubble": info.bBubble = true; break;
            case "jam": info.bJam = true; break;
            case "nut1": info.bNut1 = true; break;
        }
    }

    /// <summary>
    /// A new list of the level's goals, none collected; empty for a level with none.
    /// </summary>
    public List<TargetInfo> getLevelTargetParams(int level)
    {
        List<TargetInfo> targets = new List<TargetInfo>();
        LEVELTARGETINFO info;
        if (m_mapLevelTargetInfos.TryGetValue(level, out info))
        {
            foreach (TargetInfo target in info.targets)
            {
                TargetInfo copy = new TargetInfo();
                copy.key = target.key;
                copy.targetImagePath = target.targetImagePath;
                copy.targetCount = target.targetCount;
                targets.Add(copy);
            }
        }
        return targets;
    }

    /// <summary>
    /// The goal key a tile tag counts for ("coc1" gives "coc", "elem3_bottle" gives "bottle"); a key gives itself;
    /// empty for a tag that is no goal.
    /// </summary>
    public string getTargetKeyByTag(string tag)
    {
        if (tag == "elemBear") return "elemBear";
        if (tag.Contains("bear")) return "bear";
        if (tag == "bottle" || tag.Contains("_bottle")) return "bottle";
        if (tag == "blackcoc") return "blackcoc";
        if (tag.StartsWith("coc")) return "coc";
        if (tag.StartsWith("netTerrain")) return "netTerrain";
        if (tag.StartsWith("net")) return "net";
        if (tag.StartsWith("ice")) return "ice";
        if (tag.StartsWith("cookie")) return "cookie";
        if (tag.StartsWith("balloon")) return "balloon";
        if (tag.StartsWith("rainbowcake")) return "rainbowcake";
        if (tag.StartsWith("bubble")) return "bubble";
        if (tag == "jam") return "jam";
        if (tag == "nut1") return "nut1";
        return string.Empty;
    }

    /// <summary>
    /// The level's goal keys as read; empty for a level with none.
    /// </summary>
    public List<string> getTargetKeysByLevelID(int level)
    {
        List<string> keys = new List<string>();
        LEVELTARGETINFO info;
        if (m_mapLevelTargetInfos.TryGetValue(level, out info))
        {
            foreach (TargetInfo target in info.targets)
            {
                keys.Add(target.key);
            }
        }
        return keys;
    }

    /// <summary>
    /// True when the tile tag (or goal key) is one of the level's goals.
    /// </summary>
    public bool isLevelTargetType(int level, string tag)
    {
        string key = getTargetKeyByTag(tag);
        return key != string.Empty && getTargetKeysByLevelID(level).Contains(key);
    }

    /// <summary>
    /// A goal that lives on the elem layer: bottles, balloons, rainbow cakes or nuts.
    /// </summary>
    public bool hasElemLayerTarget(int level)
    {
        return isLevelTargetType(level, "bottle") || isLevelTargetType(level, "balloon")
            || isLevelTargetType(level, "rainbowcake") || isLevelTargetType(level, "nut1");
    }

    public bool isJamLevel(int level)
    {
        return isLevelTargetType(level, "jam");
    }

    /// <summary>
    /// Coc levels show no score bar.
    /// </summary>
    public bool isCocLevel(int level)
    {
        return isLevelTargetType(level, "blackcoc") || isLevelTargetType(level, "coc");
    }
}
