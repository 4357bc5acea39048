/*
 * Shows the start panel for a climb challenge and launches it. CreateAndShow sets
 * RamData.m_bClimbFlag, picks one of five climb levels in the given group at random, and loads
 * that level's targets. InitAndShow then fills the title, the first target's picture and text, and
 * marks the five progress rows from nClimbLevelLeft. Starting stores the level in RamData and
 * loads GameScene, and closing clears the climb flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StartClimbLevelScript : PopPanel
{
    public Text levelTitle;
    public Text targetDescription;
    public Image targetImage;
    /// <summary>
    /// The five progress rows, one per climb stage.
    /// </summary>
    public RectTransform[] m_startClimbLevelInfos = new RectTransform[5];
    public RectTransform m_trCurLevelEffect;

    /// <summary>
    /// The chosen climb level, already offset by 900.
    /// </summary>
    private int mLevel;
    private Material mNormalMaterial;
    private Material mGrayMaterial;

    public static void CreateAndShow(Transform parent, int level)
    {
        if (m_strCurPopPanelName == "StartClimbLevelPanel")
        {
            return;
        }
        m_strCurPopPanelName = "StartClimbLevelPanel";
        RamData.m_bClimbFlag = true;
        GameObject cachePopPanel = PopPanelCache.getCachePopPanelGO("StartClimbLevelPanel");
        GameObject panelGameobject = null;
        if (cachePopPanel != null)
        {
            panelGameobject = GameObject.Instantiate(cachePopPanel);
        }
        else
        {
            panelGameobject = GameObject.Instantiate(Resources.Load<GameObject>("prefabs/Panel/StartClimbLevelPanel"));
        }

        Transform parentTransform = parent;
        Transform popPanelCanvas = parent.Find("popPanelCanvas");
        if (popPanelCanvas != null)
        {
            parentTransform = popPanelCanvas;
        }
        panelGameobject.transform.SetParent(parentTransform, false);
        StartClimbLevelScript panelScript = panelGameobject.GetComponent<StartClimbLevelScript>();

        // Group level covers levels 5(level-1)+1 to 5(level-1)+5. Range excludes its upper bound,
        // so group 2 gives 6 to 10, and adding 900 makes 906 to 910.
        int startLevel = 5 * (level - 1) + 1;
        // The seed is the current second, so calls within the same second pick the same level.
        UnityEngine.Random.seed = Util.GetSecondNow();
        int climbLevel = UnityEngine.Random.Range(startLevel, startLevel + 5);
        climbLevel += 900;
        Debug.Log("----------- Climb Level: " + climbLevel);
        List<TargetInfo> levelInfo = LevelTargetInfoLoader.getInstance().getLevelTargetParams(climbLevel);
        panelScript.mLevel = climbLevel;
        panelScript.InitAndShow(levelInfo);
    }

    protected void InitAndShow(List<TargetInfo> targets)
    {
        base.InitAndShow();
        // With null targets the panel opens without its level title or target text.
        if (targets == null)
            return;

        int nLevelLeft = DBHandler.instance.nClimbLevelLeft;
        levelTitle.text = string.Format("{0} Levels Left", nLevelLeft);

        // Only the first target is shown, so the list must have at least one entry.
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
            // Any other key is treated as a gummy target, and its count is shown.
            targetDescription.text = string.Format("Collect {0} this kind of gummies", targetCount);
        }

        mNormalMaterial = Resources.Load<Material>("Materials/ui_default");
        mGrayMaterial = Resources.Load<Material>("Materials/ui_gray");

        int nLeftPanelNum = DBHandler.instance.nClimbLevelLeft;
        // This is the row index of the current stage. With 3 levels left it is 2: rows 0 and 1 are
        // normal and marked passed, row 2 is normal and gets the effect, and rows 3 and 4 are
        // gray. With 0 left it is 5, so every row shows passed and the effect is not moved.
        int nTargetPanelIndex = 5 - nLeftPanelNum;

        for (int i = 0; i < 5; i++)
        {
            // set target panel background material
            Image curRowBg = m_startClimbLevelInfos[i].GetComponent<Image>();
            if (i <= nTargetPanelIndex)
            {
                curRowBg.material = mNormalMaterial;
            }
            else
            {
                curRowBg.material = mGrayMaterial;
            }

            Transform curPassFlagTrans = m_startClimbLevelInfos[i].Find("pass");
            // Each pass flag is first turned off, so it ends up shown only for rows before the
            // current stage.
            curPassFlagTrans.gameObject.SetActive(false);

            // check pass flag
            if (i < nTargetPanelIndex)
            {
                curPassFlagTrans.gameObject.SetActive(true);
            }

            // place target row effect
            if (i == nTargetPanelIndex)
            {
                m_trCurLevelEffect.anchoredPosition = m_startClimbLevelInfos[i].anchoredPosition;
            }
        }
    }
    public void OnStartClicked()
    {
        // A life is spent only when the offset is below 4, that is, climb levels 901 to 903. Later
        // groups start at 906 and cost no life.
        int nCurClimbLevelIndex = mLevel - 900;
        if (!DBHandler.instance.CheckUnlimitedLife() && nCurClimbLevelIndex < 4)
        {
            DBHandler.instance.ReduceOneLife();
        }
        // Clearing the guard name and the panel list before the scene change lets the next scene
        // open panels again.
        m_strCurPopPanelName = string.Empty;
        RamData.level = mLevel;
        PopPanel.popPanels.Clear();
        Application.LoadLevel("GameScene");

        AudioManager.instance.PlayButtonSound();
        AudioManager.instance.PlayInGameMusic();
    }

    public void OnCloseClicked()
    {
        // Closing ends the climb and undoes the flag set in CreateAndShow.
        RamData.m_bClimbFlag = false;
        HideAndDestroy();
        AudioManager.instance.PlayButtonSound();
    }

}
