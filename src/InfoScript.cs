/*
 * Opens a single copy of the info panel. When the name is already set in the shared current-panel
 * field, CreateAndShow returns. The panel is copied from the cache when one is held, else loaded
 * from prefabs/Panel/InfoPanel.
 */
using UnityEngine;

/// <summary>
/// The info panel opened from the map's settings.
/// </summary>
public class InfoScript : PopPanel
{
    public static void CreateAndShow(Transform parent)
    {
        if (m_strCurPopPanelName == "InfoPanel")
        {
            return;
        }
        // The name is set before the panel exists, so a second call in the same frame is turned
        // away.
        m_strCurPopPanelName = "InfoPanel";

        GameObject cachePopPanel = PopPanelCache.getCachePopPanelGO("InfoPanel");
        GameObject panelGameobject = null;
        if (cachePopPanel != null)
        {
            panelGameobject = GameObject.Instantiate(cachePopPanel);
        }
        else
        {
            panelGameobject = GameObject.Instantiate(Resources.Load<GameObject>("prefabs/Panel/InfoPanel"));
        }

        Transform parentTransform = parent;
        Transform popPanelCanvas = parent.Find("popPanelCanvas");
        if (popPanelCanvas != null)
        {
            parentTransform = popPanelCanvas;
        }
        panelGameobject.transform.SetParent(parentTransform, false);
        InfoScript panelScript = panelGameobject.GetComponent<InfoScript>();
        panelScript.InitAndShow();
    }

    public void OnCloseClicked()
    {
        AudioManager.instance.PlayButtonSound();
        this.HideAndDestroy();
    }
}
