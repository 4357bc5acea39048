using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The climb event's panel: the levels of the run passed and left. Start opens the start panel of the
/// current stage, one stage for each day of the three-day event.
/// </summary>
public class ClimbInfoScript : PopPanel
{
    public Text stepsText;

    public static void CreateAndShow(Transform parent)
    {
        if (m_strCurPopPanelName == "ClimbInfo")
        {
            return;
        }
        m_strCurPopPanelName = "ClimbInfo";

        GameObject cachePopPanel = PopPanelCache.getCachePopPanelGO("ClimbInfoPanel");
        GameObject panelGameobject = null;
        if (cachePopPanel != null)
        {
            panelGameobject = GameObject.Instantiate(cachePopPanel);
        }
        else
        {
            panelGameobject = GameObject.Instantiate(Resources.Load<GameObject>("prefabs/Panel/ClimbInfoPanel"));
        }

        Transform parentTransform = parent;
        Transform popPanelCanvas = parent.Find("popPanelCanvas");
        if (popPanelCanvas != null)
        {
            parentTransform = popPanelCanvas;
        }
        panelGameobject.transform.SetParent(parentTransform, false);
        ClimbInfoScript panelScript = panelGameobject.GetComponent<ClimbInfoScript>();
        panelScript.InitAndShow();
    }

    override protected void InitAndShow()
    {
        base.InitAndShow();

        int nLevelLeft = DBHandler.instance.nClimbLevelLeft;
        stepsText.text = string.Format("{0} of 5 levels passed, {1} left", 5 - nLevelLeft, nLevelLeft);
    }

    public void OnStartClicked()
    {
        AudioManager.instance.PlayButtonSound();
        // The run is over once its last level is passed.
        if (DBHandler.instance.nClimbLevelLeft <= 0)
        {
            return;
        }

        DateTime start = DateTime.Parse(DBHandler.instance.getClimbCurTimeStr());
        int stage = Math.Min(3, (DateTime.Now - start).Days + 1);

        Transform parent = transform.parent;
        this.HideAndDestroy();
        StartClimbLevelScript.CreateAndShow(parent, stage);
    }

    public void OnCloseClicked()
    {
        AudioManager.instance.PlayButtonSound();
        this.HideAndDestroy();
    }
}
