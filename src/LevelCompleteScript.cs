/*
 * CreateAndShow opens one copy of the panel the same way the other pop panels do, then Show fills
 * it in and saves the result. Show turns on the first starCount star children, prints the score,
 * and picks what the map does next through RamData.enterSelectLevel. Continuing, or Back, closes
 * the panel and loads the map scene.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The level's end when its goals are met: the stars and the score. The best score and the highest level
/// passed are saved; back on the map a new level passed or more stars are played. A climb level won takes
/// one level off the run.
/// </summary>
public class LevelCompleteScript : PopPanel
{
    public GameObject starsContainer;
    public Text scoreText;

    public static void CreateAndShow(Transform parent, int starCount, int score)
    {
        if (m_strCurPopPanelName == "LevelComplete")
        {
            return;
        }
        m_strCurPopPanelName = "LevelComplete";

        GameObject cachePopPanel = PopPanelCache.getCachePopPanelGO("LevelCompletePanel");
        GameObject panelGameobject = null;
        if (cachePopPanel != null)
        {
            panelGameobject = GameObject.Instantiate(cachePopPanel);
        }
        else
        {
            panelGameobject = GameObject.Instantiate(Resources.Load<GameObject>("prefabs/Panel/LevelCompletePanel"));
        }

        Transform parentTransform = parent;
        Transform popPanelCanvas = parent.Find("popPanelCanvas");
        if (popPanelCanvas != null)
        {
            parentTransform = popPanelCanvas;
        }
        panelGameobject.transform.SetParent(parentTransform, false);
        LevelCompleteScript panelScript = panelGameobject.GetComponent<LevelCompleteScript>();
        panelScript.InitAndShow();
        // Show runs after InitAndShow, so the base setup is done before the stars and score are
        // set.
        panelScript.Show(starCount, score);
    }

    private void Show(int starCount, int score)
    {
        for (int i = 0; i < starsContainer.transform.childCount; i++)
        {
            // With three star children and starCount 2, children 0 and 1 show and child 2 hides; a
            // count above the child count shows them all.
            starsContainer.transform.GetChild(i).gameObject.SetActive(i < starCount);
        }
        scoreText.text = score.ToString();

        int level = RamData.level;
        if (RamData.m_bClimbFlag)
        {
            DBHandler.instance.nClimbLevelLeft = DBHandler.instance.nClimbLevelLeft - 1;
            RamData.enterSelectLevel = EnterSelectLevel.None;
            // A climb win returns here, so neither the level's best score nor the highest passed
            // level is touched; a run with 5 levels left goes to 4.
            return;
        }

        if (score > DBHandler.instance.GetScore(level))
        {
            DBHandler.instance.SetScore(level, score);
        }
        if (level > DBHandler.instance.GetMaxPassedLevel())
        {
            DBHandler.instance.SetMaxPassedLevel(level);
            RamData.enterSelectLevel = EnterSelectLevel.PassNewLevel;
        }
        else if (starCount > RamData.lastBestStarCount)
        {
            // Reached only when the level had been passed before; a star count above
            // RamData.lastBestStarCount marks more stars.
            RamData.enterSelectLevel = EnterSelectLevel.MoreStars;
        }
        else
        {
            RamData.enterSelectLevel = EnterSelectLevel.None;
        }
    }

    public void OnContinueClicked()
    {
        AudioManager.instance.PlayButtonSound();
        this.HideAndDestroy();
        Application.LoadLevel("SelectLevelScene");
    }

    public override void Back()
    {
        OnContinueClicked();
    }
}
