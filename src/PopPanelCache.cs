using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Keeps one inactive copy of each pop panel prefab under the DontDestroy object, so a panel opens from a
/// copy instead of loading its prefab each time. Panels clone the copy and activate the clone.
/// </summary>
public class PopPanelCache {

    public static bool m_bInitedFlag = false;

    private static readonly string[] PANEL_NAMES = {
        "RatePanel", "RefillHeartPanel", "ShopPanel", "StartPanel", "StartClimbLevelPanel", "MessagesPanel",
        "NoticePanel", "DailyBonusPanel", "InfoPanel", "ClimbInfoPanel", "LevelCompletePanel", "OutMovePanel", "QuitPanel",
        "PurchaseItemPanel",
    };

    private static Dictionary<string, GameObject> mCachePanels = new Dictionary<string, GameObject>();

    public static void createPopPanelCache(Transform parent)
    {
        mCachePanels.Clear();
        foreach (string name in PANEL_NAMES)
        {
            GameObject prefab = Resources.Load<GameObject>("prefabs/Panel/" + name);
            if (prefab == null)
                continue;
            GameObject panel = GameObject.Instantiate(prefab);
            panel.SetActive(false);
            panel.name = name;
            panel.transform.SetParent(parent, false);
            mCachePanels[name] = panel;
        }
        m_bInitedFlag = true;
    }

    /// <summary>
    /// The cached copy of the panel, or null when there is none (the cache was not made, or the copy is gone).
    /// </summary>
    public static GameObject getCachePopPanelGO(string prefabName)
    {
        GameObject panel;
        if (mCachePanels.TryGetValue(prefabName, out panel) && panel != null)
            return panel;
        return null;
    }
}
