/*
 * Shows the rate-the-game prompt as a pop panel and handles its two buttons. CreateAndShow clones
 * the cached panel or loads the prefab. It parents the panel under the popPanelCanvas child when
 * there is one, then calls Show, which records the prompt time and picks the text by rateBonus.
 * Rating marks the game as rated, may grant gems, posts a notification and opens the store page.
 * Both buttons then close the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class RatePanelScript : PopPanel
{
    public Text descriptionText;
    public Text btnText;

    public static void CreateAndShow(Transform parent)
    {
        // The shared current-panel name stops a second copy from opening while this one is up.
        if (m_strCurPopPanelName == "RatePanel")
        {
            return;
        }
        m_strCurPopPanelName = "RatePanel";

        GameObject cachePopPanel = PopPanelCache.getCachePopPanelGO("RatePanel");
        GameObject panelGameobject = null;
        if (cachePopPanel != null)
        {
            panelGameobject = GameObject.Instantiate(cachePopPanel);
        }
        else
        {
            panelGameobject = GameObject.Instantiate(Resources.Load<GameObject>("prefabs/Panel/RatePanel"));
        }

        Transform parentTransform = parent;
        Transform popPanelCanvas = parent.Find("popPanelCanvas");
        if (popPanelCanvas != null)
        {
            parentTransform = popPanelCanvas;
        }
        // Passing false keeps the prefab's local layout instead of its world position.
        panelGameobject.transform.SetParent(parentTransform, false);
        RatePanelScript panelScript = panelGameobject.GetComponent<RatePanelScript>();
        panelScript.Show();
    }
    private void Show()
    {
        base.InitAndShow();

        // StartPanelScript compares this timestamp with RATE_POP_INTERVAL_SEC to space out later
        // prompts.
        DBHandler.instance.ratePopSecond = Util.GetSecondNow();

        int bonus = DBHandler.instance.rateBonus;

        // A rateBonus other than 0, 1 or 2 leaves the prefab's own text unchanged.
        if (bonus == 0)
        {
            descriptionText.text = "Like this game? Rate now?";
        }
        else if (bonus == 1)
        {
            descriptionText.text = "Please rate the game five stars!\nYour support helps us make the game better!";
            btnText.text = "5 stars";
        }
        else if (bonus == 2)
        {
            descriptionText.text = string.Format("Rate five stars now and you will get {0} gems!", Config.RATE_BONUS_GEM);
        }
    }

    public void OnCloseClicked()
    {
        AudioManager.instance.PlayButtonSound();
        this.HideAndDestroy();
    }
    public void OnRateClicked()
    {
        AudioManager.instance.PlayButtonSound();
        // Only the first rating pays out and sets rated. After that, StartPanelScript stops
        // opening this prompt, and this button just closes the panel.
        if (!DBHandler.instance.rated)
        {
            int bonus = DBHandler.instance.rateBonus;
            if (bonus == 2)
            {
                DBHandler.instance.AddGem(Config.RATE_BONUS_GEM);
            }

            DBHandler.instance.rated = true;

            NotificationCenter.defaultCenter.PostNotification(this, "OnRatedNotifycation");
            Application.OpenURL("market://details?id=YOUR_PACKAGE_ID");
        }
        this.HideAndDestroy();
    }
}
