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
                target.targetImagePath = "ui/icon/" + target.key + "_target";
                info.targets.Add(target);
                setFlag(info, target.key);
            }
            m_mapLevelTargetInfos[int.Parse(words[0])] = info;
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
}
