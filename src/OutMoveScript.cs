using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The level's end when the moves run out, or a gingerman runs away: the goals with a check or a cross.
/// Retry returns to the map and opens the level's start panel again. A climb run lost starts over.
/// </summary>
public class OutMoveScript : PopPanel
{
    public Text titleText;
    public RectTransform targetContainer;
    public RectTransform singleTargetPrefab;

    public int targetWidth = 100;

    public static void CreateAndShow(Transform parent, List<TargetInfo> targets, bool bMiceRunAway)
    {
        if (m_strCurPopPanelName == "OutMove")
        {
            return;
        }
        m_strCurPopPanelName = "OutMove";

        GameObject cachePopPanel = PopPanelCache.getCachePopPanelGO("OutMovePanel");
        GameObject panelGameobject = null;
        if (cachePopPanel != null)
        {
            panelGameobject = GameObject.Instantiate(cachePopPanel);
        }
        else
        {
            panelGameobject = GameObject.Instantiate(Resources.Load<GameObject>("prefabs/Panel/OutMovePanel"));
        }

        Transform parentTransform = parent;
        Transform popPanelCanvas = parent.Find("popPanelCanvas");
        if (popPanelCanvas != null)
        {
            parentTransform = popPanelCanvas;
        }
        panelGameobject.transform.SetParent(parentTransform, false);
        OutMoveScript panelScript = panelGameobject.GetComponent<OutMoveScript>();
        panelScript.InitAndShow();
        panelScript.Show(targets, bMiceRunAway);
    }

    private void Show(List<TargetInfo> targets, bool bMiceRunAway)
    {
        titleText.text = bMiceRunAway ? "The gingerman ran away!" : "Out of moves!";

        for (int i = 0; i < targets.Count; ++i)
        {
            RectTransform rt = Instantiate<RectTransform>(singleTargetPrefab);
            SingleTargetScript script = rt.GetComponent<SingleTargetScript>();
            script.Set(targets[i].targetImagePath, targets[i].collectCount, targets[i].targetCount);
            rt.SetParent(targetContainer, false);
            rt.localPosition = new Vector2((1 - targets.Count) * 0.5f * targetWidth + i * targetWidth, 0);
        }

        if (RamData.m_bClimbFlag)
        {
            // One life for five levels: a lost climb level starts the run over.
            DBHandler.instance.nClimbLevelLeft = 5;
        }
    }

    public void OnRetryClicked()
    {
        AudioManager.instance.PlayButtonSound();
        // A climb level is not retried from the map; its start panel belongs to the climb.
        RamData.enterSelectLevel = RamData.m_bClimbFlag ? EnterSelectLevel.None : EnterSelectLevel.Retry;
        this.HideAndDestroy();
        Application.LoadLevel("SelectLevelScene");
    }

    public void OnCloseClicked()
    {
        AudioManager.instance.PlayButtonSound();
        RamData.enterSelectLevel = EnterSelectLevel.None;
        this.HideAndDestroy();
        Application.LoadLevel("SelectLevelScene");
    }

    public override void Back()
    {
        OnCloseClicked();
    }
}
