/*
 * Shows the pre-level panel with the level title, the first target and a Facebook top list, and
 * starts the level. CreateAndShow may open the daily bonus, the max-level notice or the rate
 * prompt in its place. Otherwise it creates the panel like the other pop panels and passes the
 * targets to InitAndShow. Starting spends a life unless lives are unlimited, stores the level and
 * its previous best star count in RamData, and loads GameScene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StartPanelScript : PopPanel
{
    public GameObject starsContainer;
    public Text levelTitle;
    public Text targetDescription;
    public Image targetImage;

    /// <summary>
    /// Found among this panel's children each time the panel is shown.
    /// </summary>
    private FBTopListScript mFBTopListScript;
    private int mLevel;

    /// <summary>
    /// Order matters. A missing daily reward, a level past MAX_LEVEL_COUNT or a due rate prompt
    /// opens another panel and returns before the guard name is set.
    /// </summary>
    public static void CreateAndShow(Transform parent, List<TargetInfo> targets, int level)
    {
        Debug.LogError("------------>10");
        // If today's reward has not been claimed, the daily bonus panel opens instead of this one.
        if (!DBHandler.instance.dailyReward)
        {
            Debug.LogError("------------>11");
            DailyBonusScript.CreateAndShow(parent);
            return;
        }
        Debug.LogError("------------>12");
        if (level > Config.MAX_LEVEL_COUNT)
        {
            NoticePanelScript.CreateAndShow(parent, NoticeType.MaxLevel);
            return;
        }
        Debug.LogError("------------>13");

        Debug.LogError("1"+DBHandler.instance.rated);
        Debug.LogError("2"+DBHandler.instance.rateBonus);
        Debug.LogError("3" + level);
        Debug.LogError("4" + DBHandler.instance.ratePopStartLevel);
        Debug.LogError("5" + Util.GetSecondNow());
        Debug.LogError("6" + DBHandler.instance.ratePopSecond);
        Debug.LogError("7" + (Util.GetSecondNow() - DBHandler.instance.ratePopSecond));
        Debug.LogError("------------>14");
        // The rate prompt appears only for an unrated game at or past ratePopStartLevel, and at
        // least RATE_POP_INTERVAL_SEC after the last prompt. RatePanelScript stores the time of
        // that last prompt when it is shown.
        if (!DBHandler.instance.rated && level >= DBHandler.instance.ratePopStartLevel && Util.GetSecondNow() - DBHandler.instance.ratePopSecond >= Config.RATE_POP_INTERVAL_SEC)
        {
            RatePanelScript.CreateAndShow(parent);
            return;
        }
        // This guard runs only after the three checks above, so it never blocks those panels.
        if (m_strCurPopPanelName == "StartPanel")
        {
            return;
        }
        Debug.LogError("------------>15");
        m_strCurPopPanelName = "StartPanel";

        GameObject cachePopPanel = PopPanelCache.getCachePopPanelGO("StartPanel");
        GameObject panelGameobject = null;
        if (cachePopPanel != null)
        {
            panelGameobject = GameObject.Instantiate(cachePopPanel);
        }
        else
        {
            panelGameobject = GameObject.Instantiate(Resources.Load<GameObject>("prefabs/Panel/StartPanel"));
        }

        Debug.LogError("------------>16");
        Transform parentTransform = parent;
        Transform popPanelCanvas = parent.Find("popPanelCanvas");
        if (popPanelCanvas != null)
        {
            parentTransform = popPanelCanvas;
        }
        panelGameobject.transform.SetParent(parentTransform, false);
        StartPanelScript panelScript = panelGameobject.GetComponent<StartPanelScript>();
        // mLevel must be set before InitAndShow, which uses it for the title and the top list.
        panelScript.mLevel = level;
        panelScript.InitAndShow(targets);
        Debug.LogError("------------>17");
    }

    protected void InitAndShow(List<TargetInfo> targets)
    {
        base.InitAndShow();
        // Expects an FBTopListScript somewhere under this panel.
        this.mFBTopListScript = base.transform.GetComponentInChildren<FBTopListScript>();

        levelTitle.text = string.Format("Level {0}", mLevel);

        // A count of zero hides every star.
        this.SetStarsCount(0);
        this.mFBTopListScript.Show(mLevel);

        // Only the first target is shown, so the list must not be empty.
        string targetName = targets[0].key;
        int targetCount = targets[0].targetCount;
        string targetImage = targets[0].targetImagePath;
        this.targetImage.sprite = UnityEngine.Resources.Load<Sprite>(targetImage);

        if (targetName == "jam")
        {
            targetDescription.text = "Spread the jam everywhere!";            
        }
        else if (targetName == "bear")
        {
            targetDescription.text = "Break the ice to find the rabbits!";            
        }
        else if (targetName == "nut1")
        {
            targetDescription.text = "Get the bear above the candy string!";
        }
        else if (targetName == "elemBear")
        {
            targetDescription.text = "Save the bears";
        }
        else if (targetName == "bottle")
        {
            targetDescription.text = "Pop the bottles!";
        }
        else if (targetName == "blackcoc" || targetName == "coc")
        {
            targetDescription.text = "Remove the chocolates!";
        }
        else
        {
            targetDescription.text = string.Format("Collect {0} this kind of gummies", targetCount);
        }
    }

    public void OnStartClicked()
    {
        if (!DBHandler.instance.CheckUnlimitedLife())
        {
            DBHandler.instance.ReduceOneLife();
        }
        RamData.level = mLevel;

        // best star count
        int lastScore = DBHandler.instance.GetScore(mLevel);        
        // Converts the saved best score into stars for this level, so the game scene knows the
        // previous best.
        RamData.lastBestStarCount = LevelDropParamLoader.getInstance().getStarByScore(mLevel, lastScore);

        // Cleared before loading, so the guard does not block panels in the next scene. popPanels
        // is emptied for the same reason.
        m_strCurPopPanelName = string.Empty;
        PopPanel.popPanels.Clear();
        Application.LoadLevel("GameScene");

        AudioManager.instance.PlayButtonSound();
        AudioManager.instance.PlayInGameMusic();
    }

    public void OnCloseClicked()
    {
        HideAndDestroy();
        AudioManager.instance.PlayButtonSound();
    }

    public void SetStarsCount(int count)
    {
        for (int i = 0; i < starsContainer.transform.childCount; i++)
        {
            Transform star = starsContainer.transform.GetChild(i);
            // Child i is shown when i is below count. A count of 2 shows the first two stars and
            // hides the rest.
            star.gameObject.SetActive(i < count);
        }
    }
}
