using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A level's moves, the scores of its three stars and how often each base element drops.
/// </summary>
public class LEVELDROPPARAM {
    public int nMoves;
    public int[] nStarScores = new int[3];
    // Weights of elem1 to elem7 dropping, in percent.
    public float[] fElemProbs = new float[7];
    public float fBottleProb;
    // The base element of the bonus specials when set; empty when none.
    public string strCustomBaseDropTag = string.Empty;
}

/// <summary>
/// Reads Resources/data/LevelDropParam: a line per level, "level moves star1 star2 star3 p1 .. p7 bottleProb
/// customDropTag" ("-" for no custom tag).
/// </summary>
public class LevelDropParamLoader {

    private static LevelDropParamLoader mInstance = null;

    public Dictionary<int, LEVELDROPPARAM> m_mapLevelDropParams = new Dictionary<int, LEVELDROPPARAM>();

    // The level being played: cumulative drop thresholds of elem1 to elem7 out of 10000.
    public float[] m_runTimeBaseDropElemProbRange = new float[7];

    public static LevelDropParamLoader getInstance()
    {
        if (mInstance == null)
        {
            mInstance = new LevelDropParamLoader();
            mInstance.load();
        }
        return mInstance;
    }

    private void load()
    {
        TextAsset data = Resources.Load<TextAsset>("data/LevelDropParam");
        foreach (string line in data.text.Split('\n'))
        {
            string[] words = line.Trim().Split(new char[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);
            if (words.Length < 14 || words[0].StartsWith("#"))
                continue;

            LEVELDROPPARAM param = new LEVELDROPPARAM();
            param.nMoves = int.Parse(words[1]);
            for (int i = 0; i < 3; i++)
            {
                param.nStarScores[i] = int.Parse(words[2 + i]);
            }
            for (int i = 0; i < 7; i++)
            {
                param.fElemProbs[i] = float.Parse(words[5 + i], System.Globalization.CultureInfo.InvariantCulture);
            }
            param.fBottleProb = float.Parse(words[12], System.Globalization.CultureInfo.InvariantCulture);
            param.strCustomBaseDropTag = words[13] == "-" ? string.Empty : words[13];
            m_mapLevelDropParams[int.Parse(words[0])] = param;
        }
    }

    public LEVELDROPPARAM getDropParamByLevelID(int level)
    {
        LEVELDROPPARAM param;
        m_mapLevelDropParams.TryGetValue(level, out param);
        return param;
    }

    /// <summary>
    /// Stars for a score: 0 below the first star's score, up to 3; 0 for a level with no data.
    /// </summary>
    public int getStarByScore(int level, int score)
    {
        LEVELDROPPARAM param = getDropParamByLevelID(level);
        if (param == null)
        {
            return 0;
        }
        int star = 0;
        while (star < 3 && score >= param.nStarScores[star])
        {
            star++;
        }
        return star;
    }

    /// <summary>
    /// Sets the drop thresholds for the level. The last element it drops reaches 10000, so every roll finds one.
    /// </summary>
    public void initBaseDropElemProp(int level)
    {
        LEVELDROPPARAM param = getDropParamByLevelID(level);
        float sum = 0;
        int last = 0;
        for (int i = 0; i < 7; i++)
        {
            sum += param.fElemProbs[i] * 100;
            m_runTimeBaseDropElemProbRange[i] = sum;
            if (param.fElemProbs[i] > 0)
            {
                last = i;
            }
        }
        for (int i = last; i < 7; i++)
        {
            m_runTimeBaseDropElemProbRange[i] = 10000;
        }
    }

    /// <summary>
    /// The base element the level's bonus specials are made of: its custom drop tag, or else a random element it
    /// drops ("elem3").
    /// </summary>
    public string getCustomBaseDropTag(int level)
    {
        LEVELDROPPARAM param = getDropParamByLevelID(level);
        if (param != null && param.strCustomBaseDropTag != string.Empty)
        {
            return param.strCustomBaseDropTag;
        }
        int random = UnityEngine.Random.Range(0, 10000 + 1);
        for (int i = 0; i < 7; i++)
        {
            if (random <= m_runTimeBaseDropElemProbRange[i])
            {
                return "elem" + (i + 1);
            }
        }
        return "elem1";
    }

    public float getBottleProbByLevelID(int level)
    {
        LEVELDROPPARAM param = getDropParamByLevelID(level);
        if (param == null)
        {
            return 0;
        }
        return param.fBottleProb;
    }

    /// <summary>
    /// Where star 1 to 3 sits on the score bar: its score over the third star's.
    /// </summary>
    public float getCurLevelStarsPercent(int level, int star)
    {
        LEVELDROPPARAM param = getDropParamByLevelID(level);
        if (param == null)
        {
            return star / 3.0f;
        }
        return param.nStarScores[star - 1] / (float)param.nStarScores[2];
    }
}
