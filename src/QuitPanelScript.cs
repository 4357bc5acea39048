/*
 * Shows a single quit question over the game scene: CreateAndShow builds it from a cached copy or
 * the prefab, and its buttons either load the level map or close it.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Asks before leaving the level for the map. Once a move has been made, leaving loses the life the level
/// took, and the panel says so.
/// </summary>
public class QuitPanelScript : PopPanel
{
    public Text descriptionText;

    public static void CreateAndShow(Transform parent, bool bNoOperateFlag)
    {
        // The name of the pop panel on screen is shared state, so a second QuitPanel is not opened
        // while one shows.
        if (m_strCurPopPanelName == "QuitPanel")
        {
            return;
        }
        m_strCurPopPanelName = "QuitPanel";

        GameObject cachePopPanel = PopPanelCache.getCachePopPanelGO("QuitPanel");
        GameObject panelGameobject = null;
        if (cachePopPanel != null)
        {
            panelGameobject = GameObject.Instantiate(cachePopPanel);
        }
        else
        {
            panelGameobject = GameObject.Instantiate(Resources.Load<GameObject>("prefabs/Panel/QuitPanel"));
        }

        Transform parentTransform = parent;
        // The panel goes under the parent's popPanelCanvas child when there is one.
        Transform popPanelCanvas = parent.Find("popPanelCanvas");
        if (popPanelCanvas != null)
        {
            parentTransform = popPanelCanvas;
        }
        panelGameobject.transform.SetParent(parentTransform, false);
        QuitPanelScript panelScript = panelGameobject.GetComponent<QuitPanelScript>();
        panelScript.InitAndShow();
        // A true flag means no move has been made yet, so the plain question shows.
        panelScript.descriptionText.text = bNoOperateFlag ? "Leave the level?" : "If you leave now, you will lose a life!";
    }

    public void OnLeaveClicked()
    {
        AudioManager.instance.PlayButtonSound();
        // None tells the map it was entered plainly, so it plays nothing on arrival.
        RamData.enterSelectLevel = EnterSelectLevel.None;
        this.HideAndDestroy();
        Application.LoadLevel("SelectLevelScene");
    }

    public void OnCloseClicked()
    {
        AudioManager.instance.PlayButtonSound();
        this.HideAndDestroy();
    }
}
