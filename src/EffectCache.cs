using UnityEngine;

/// <summary>
/// Holds the effects kept across scenes, under the DontDestroy object.
/// </summary>
public class EffectCache {

    public static bool m_bInitedFlag = false;

    public static void createEffectCache(Transform parent)
    {
        GameObject cache = new GameObject("EffectCache");
        cache.transform.SetParent(parent, false);
        m_bInitedFlag = true;
    }
}
