using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Lives: the current count, the maximum, and the seconds counted towards the next life.
/// </summary>
public class LifeInfo {
    public int lifeCount;
    public int maxLifeCount;
    public int recoverSec;
}

/// <summary>
/// The player's saved data, kept in PlayerPrefs.
/// </summary>
public class DBHandler {

    public static readonly DBHandler instance = new DBHandler();

    private const string CLIMB_TIME_FORMAT = "yyyy-MM-dd HH:mm:ss";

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

    #region Gems

    public int GetGemCount()
    {
        return PlayerPrefs.GetInt("gem", 0);
    }

    public void AddGem(int delta)
    {
        PlayerPrefs.SetInt("gem", GetGemCount() + delta);
    }

    #endregion

    #region Lives

    /// <summary>
    /// Brings back one life for every LIFE_INCREASE_SEC since the saved time, up to the maximum, and saves
    /// the result. The saved time moves on by the lives given, so the rest keeps counting.
    /// </summary>
    public LifeInfo GetLifeInfo()
    {
        LifeInfo info = new LifeInfo();
        info.maxLifeCount = Config.MAX_LIFE_COUNT;
        info.lifeCount = PlayerPrefs.GetInt("lifeCount", Config.MAX_LIFE_COUNT);
        if (info.lifeCount < info.maxLifeCount)
        {
            int now = Util.GetSecondNow();
            int lifeTime = PlayerPrefs.GetInt("lifeTime", now);
            int gained = (now - lifeTime) / Config.LIFE_INCREASE_SEC;
            if (info.lifeCount + gained >= info.maxLifeCount)
            {
                info.lifeCount = info.maxLifeCount;
            }
            else
            {
                info.lifeCount += gained;
                lifeTime += gained * Config.LIFE_INCREASE_SEC;
                info.recoverSec = now - lifeTime;
                PlayerPrefs.SetInt("lifeTime", lifeTime);
            }
            PlayerPrefs.SetInt("lifeCount", info.lifeCount);
        }
        return info;
    }

    public void ReduceOneLife()
    {
        LifeInfo info = GetLifeInfo();
        if (info.lifeCount <= 0)
        {
            return;
        }
        // The count towards the next life starts when the lives drop below the maximum.
        if (info.lifeCount == info.maxLifeCount)
        {
            PlayerPrefs.SetInt("lifeTime", Util.GetSecondNow());
        }
        PlayerPrefs.SetInt("lifeCount", info.lifeCount - 1);
    }

    public void addOneLife()
    {
        LifeInfo info = GetLifeInfo();
        if (info.lifeCount < info.maxLifeCount)
        {
            PlayerPrefs.SetInt("lifeCount", info.lifeCount + 1);
        }
    }

    public void refillAllHeart()
    {
        PlayerPrefs.SetInt("lifeCount", Config.MAX_LIFE_COUNT);
    }

    public bool CheckUnlimitedLife()
    {
        return GetUnlimitedLifeSec() > 0;
    }

    /// <summary>
    /// Seconds of unlimited lives left; the end time is saved under "unlimitedLifeEnd".
    /// </summary>
    public int GetUnlimitedLifeSec()
    {
        return Math.Max(0, PlayerPrefs.GetInt("unlimitedLifeEnd", 0) - Util.GetSecondNow());
    }

    #endregion

    #region Levels

    public int GetScore(int level)
    {
        return PlayerPrefs.GetInt("score" + level, 0);
    }

    public void SetScore(int level, int score)
    {
        PlayerPrefs.SetInt("score" + level, score);
    }

    /// <summary>
    /// The highest level passed, 1-based; 0 when none.
    /// </summary>
    public int GetMaxPassedLevel()
    {
        return PlayerPrefs.GetInt("maxPassedLevel", 0);
    }

    public void SetMaxPassedLevel(int level)
    {
        PlayerPrefs.SetInt("maxPassedLevel", level);
    }

    #endregion

    #region Game items

    public int GetGameItemCount(string key)
    {
        return PlayerPrefs.GetInt("item_" + key, 0);
    }

    public void useGameItem(string key)
    {
        AddGameItem(key, -1);
    }

    public void AddGameItem(string key, int count)
    {
        PlayerPrefs.SetInt("item_" + key, GetGameItemCount(key) + count);
    }

    #endregion

    #region Daily bonus and rating

    /// <summary>
    /// Whether today's bonus has been taken.
    /// </summary>
    public bool dailyReward
    {
        get { return PlayerPrefs.GetString("dailyRewardDay", "") == DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture); }
        set { PlayerPrefs.SetString("dailyRewardDay", value ? DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : ""); }
    }

    public bool rated
    {
        get { return PlayerPrefs.GetInt("rated", 0) == 1; }
        set { PlayerPrefs.SetInt("rated", value ? 1 : 0); }
    }

    // Picks the rate prompt: 0 asks, 1 asks for five stars, 2 offers RATE_BONUS_GEM gems.
    public int rateBonus
    {
        get { return PlayerPrefs.GetInt("rateBonus", 2); }
    }

    // When the rate prompt last opened, in Util.GetSecondNow seconds.
    public int ratePopSecond
    {
        get { return PlayerPrefs.GetInt("ratePopSecond", 0); }
        set { PlayerPrefs.SetInt("ratePopSecond", value); }
    }

    // The first level whose start panel may bring the rate prompt.
    public int ratePopStartLevel
    {
        get { return PlayerPrefs.GetInt("ratePopStartLevel", 5); }
    }

    #endregion

    #region Climb

    /// <summary>
    /// The climb event runs for three days from its start time, until its last level is passed.
    /// </summary>
    public bool isClimbEnable()
    {
        DateTime start = DateTime.ParseExact(getClimbCurTimeStr(), CLIMB_TIME_FORMAT, CultureInfo.InvariantCulture);
        return DateTime.Now < start.AddDays(3) && nClimbLevelLeft > 0;
    }

    /// <summary>
    /// The climb event's start time, saved under "climbStartTime"; the first ask starts it now.
    /// </summary>
    public string getClimbCurTimeStr()
    {
        string startTime = PlayerPrefs.GetString("climbStartTime", "");
        if (startTime == "")
        {
            startTime = DateTime.Now.ToString(CLIMB_TIME_FORMAT, CultureInfo.InvariantCulture);
            PlayerPrefs.SetString("climbStartTime", startTime);
        }
        return startTime;
    }

    // The climb levels left in the run, from 5 down.
    public int nClimbLevelLeft
    {
        get { return PlayerPrefs.GetInt("climbLevelLeft", 5); }
        set { PlayerPrefs.SetInt("climbLevelLeft", value); }
    }

    #endregion
}
