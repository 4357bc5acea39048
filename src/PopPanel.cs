using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Base of the pop-up panels. A panel's static CreateAndShow sets m_strCurPopPanelName as a guard, so the
/// same panel does not open twice, then calls InitAndShow. popPanels holds the open panels, the top one
/// last opened; Escape closes it through Back.
/// </summary>
public class PopPanel : MonoBehaviour {

    protected static string m_strCurPopPanelName = string.Empty;
    public static Stack<PopPanel> popPanels = new Stack<PopPanel>();

    // How long the closing panel stays before it is destroyed, so a sound it started can still play.
    private const float CLOSE_TIME = 0.3f;

    private string mPanelName = string.Empty;

    protected virtual void InitAndShow()
    {
        mPanelName = m_strCurPopPanelName;
        RemoveFromPopPanels(null);
        popPanels.Push(this);
        gameObject.SetActive(true);
        transform.SetAsLastSibling();
    }

    /// <summary>
    /// Takes the panel off the stack, gives the guard name back to the panel below (or clears it) so this
    /// panel can open again, and destroys it once it has closed.
    /// </summary>
    protected void HideAndDestroy()
    {
        RemoveFromPopPanels(this);
        m_strCurPopPanelName = popPanels.Count > 0 ? popPanels.Peek().mPanelName : string.Empty;
        StartCoroutine(DestroyAfterClose());
    }

    public virtual void Back()
    {
        AudioManager.instance.PlayButtonSound();
        NotificationCenter.defaultCenter.RemoveObserver(this);
        HideAndDestroy();
    }

    /// <summary>
    /// Removes the panel, and any panel already destroyed, from the stack, keeping the order of the rest.
    /// </summary>
    private static void RemoveFromPopPanels(PopPanel panel)
    {
        List<PopPanel> rest = new List<PopPanel>(popPanels);
        rest.Reverse();
        popPanels.Clear();
        foreach (PopPanel p in rest)
        {
            if (p != null && p != panel)
                popPanels.Push(p);
        }
    }

    private IEnumerator DestroyAfterClose()
    {
        yield return new WaitForSeconds(CLOSE_TIME);
        Destroy(gameObject);
    }
}
