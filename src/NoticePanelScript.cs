/*
 * Shows a notice of one of four kinds with confirm and close buttons. CreateAndShow drops the
 * request while a notice is open, takes the guard name, clones the cached copy or else loads the
 * prefab, and puts it under popPanelCanvas when the parent has one. It stores the kind before
 * calling InitAndShow, which picks the text from that kind. Both buttons play the click sound and
 * close the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public enum NoticeType
{
    QuitGame,
    FbNeedLogin,
    HeartFull,
    MaxLevel,
}

/// <summary>
/// A short notice with a confirm button. Confirming QuitGame quits the application; the others only close.
/// </summary>
public class NoticePanelScript : PopPanel
{
    public Text noticeText;

    private NoticeType mNoticeType;

    public static void CreateAndShow(Transform parent, NoticeType noticeType)
    {
        // The guard is one name for all four kinds, so while any notice is open a second one of
        // any kind is dropped, not queued.
        if (m_strCurPopPanelName == "NoticePanel")
        {
            return;
        }
        m_strCurPopPanelName = "NoticePanel";

        GameObject cachePopPanel = PopPanelCache.getCachePopPanelGO("NoticePanel");
        GameObject panelGameobject = null;
        if (cachePopPanel != null)
        {
            panelGameobject = GameObject.Instantiate(cachePopPanel);
        }
        else
        {
            panelGameobject = GameObject.Instantiate(Resources.Load<GameObject>("prefabs/Panel/NoticePanel"));
        }

        Transform parentTransform = parent;
        Transform popPanelCanvas = parent.Find("popPanelCanvas");
        if (popPanelCanvas != null)
        {
            parentTransform = popPanelCanvas;
        }
        // False keeps the prefab's local layout instead of its world position under the new
        // parent.
        panelGameobject.transform.SetParent(parentTransform, false);
        NoticePanelScript panelScript = panelGameobject.GetComponent<NoticePanelScript>();
        panelScript.mNoticeType = noticeType;
        panelScript.InitAndShow();
    }

    override protected void InitAndShow()
    {
        // Runs first, so the panel is on the stack and holds the guard name before its text is
        // set.
        base.InitAndShow();

        if (mNoticeType == NoticeType.QuitGame)
        {
            noticeText.text = "Do you want to quit the game?";
        }
        else if (mNoticeType == NoticeType.FbNeedLogin)
        {
            noticeText.text = "Please log in with Facebook first!";
        }
        else if (mNoticeType == NoticeType.HeartFull)
        {
            noticeText.text = "Your lives are full!";
        }
        else if (mNoticeType == NoticeType.MaxLevel)
        {
            noticeText.text = "More levels are coming soon!";
        }
    }

    public void OnConfirmClicked()
    {
        AudioManager.instance.PlayButtonSound();
        if (mNoticeType == NoticeType.QuitGame)
        {
            // Quit does nothing in the editor. Either way the panel still closes on the next line.
            Application.Quit();
        }
        this.HideAndDestroy();
    }

    public void OnCloseClicked()
    {
        AudioManager.instance.PlayButtonSound();
        this.HideAndDestroy();
    }
}
