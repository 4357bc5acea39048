/*
 * CreateAndShow returns at once if the shared current-panel name already says DailyBonus.
 * Otherwise it takes that name, copies the cached panel or loads the prefab, places the panel
 * under popPanelCanvas when the parent has one, and runs InitAndShow.
 */
using UnityEngine;

/// <summary>
/// Today's bonus. The start panel opens this instead while it is not taken; taking it marks the day.
/// </summary>
public class DailyBonusScript : PopPanel
{
    public static void CreateAndShow(Transform parent)
    {
        if (m_strCurPopPanelName == "DailyBonus")
        {
            return;
        }
        m_strCurPopPanelName = "DailyBonus";

        GameObject cachePopPanel = PopPanelCache.getCachePopPanelGO("DailyBonusPanel");
        GameObject panelGameobject = null;
        if (cachePopPanel != null)
        {
            panelGameobject = GameObject.Instantiate(cachePopPanel);
        }
        else
        {
            panelGameobject = GameObject.Instantiate(Resources.Load<GameObject>("prefabs/Panel/DailyBonusPanel"));
        }

        Transform parentTransform = parent;
        // Transform.Find with a plain name looks only at the direct children of parent.
        Transform popPanelCanvas = parent.Find("popPanelCanvas");
        if (popPanelCanvas != null)
        {
            parentTransform = popPanelCanvas;
        }
        panelGameobject.transform.SetParent(parentTransform, false);
        DailyBonusScript panelScript = panelGameobject.GetComponent<DailyBonusScript>();
        panelScript.InitAndShow();
    }

    public void OnTakeClicked()
    {
        AudioManager.instance.PlayButtonSound();
        // The setter stores today's date, so dailyReward reads true only until the date changes.
        DBHandler.instance.dailyReward = true;
        this.HideAndDestroy();
    }
}
