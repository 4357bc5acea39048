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
    // The base element that replaces random drops when set; empty when none.
    public string strCustomBaseDropTag = string.Empty;
}

/// <summary>
/// Reads Resources/data/LevelDropParam: a line per level, "level moves star1 star2 star3 p1 .. p7 bottleProb
/// customDropTag" ("-" for no custom tag).
/// </summary>
public class LevelDropParamLoader {

    private static LevelDropParamLoader mInstance = null;

    public Dictionary<int, LEVELDROPPARAM> m_mapLevelDropParams = new Dictionary<int, LEVELDROPPARAM>();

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
}
