/*
 * Shows the refill-hearts pop panel and handles its buttons. CreateAndShow follows the shared
 * pop-panel pattern. It returns if this panel is already current, otherwise clones the cached
 * panel or loads the prefab, parents it under popPanelCanvas when present, and calls InitAndShow.
 * Buying refills all hearts for REFILL_HEART_GEM gems, or opens the shop when the player has too
 * few gems. Asking friends goes through the Facebook handler once the player is logged in.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RefillHeartScript : PopPanel
{
    public static void CreateAndShow(Transform parent)
    {
        // Returns early when this panel is already the current pop panel. The guard name only has
        // to match the value set just below, not the cache key.
        if (m_strCurPopPanelName == "RefillHeart")
        {
            return;
        }
        m_strCurPopPanelName = "RefillHeart";

        GameObject cachePopPanel = PopPanelCache.getCachePopPanelGO("RefillHeartPanel");
        GameObject panelGameobject = null;
        if (cachePopPanel != null)
        {
            panelGameobject = GameObject.Instantiate(cachePopPanel);
        }
        else
        {
            panelGameobject = GameObject.Instantiate(Resources.Load<GameObject>("prefabs/Panel/RefillHeartPanel"));
        }

        Transform parentTransform = parent;
        Transform popPanelCanvas = parent.Find("popPanelCanvas");
        if (popPanelCanvas != null)
        {
            parentTransform = popPanelCanvas;
        }
        panelGameobject.transform.SetParent(parentTransform, false);
        RefillHeartScript panelScript = panelGameobject.GetComponent<RefillHeartScript>();
        panelScript.InitAndShow();
    }
    public void OnCloseClicked()
    {
        AudioManager.instance.PlayButtonSound();
        this.HideAndDestroy();
    }
    public void OnAskFriendsClicked()
    {
        AudioManager.instance.PlayButtonSound();
        // Without a login the request can't be sent, so a notice panel opens beside this one
        // instead.
        if (!SDKMgr.Instance.faceBook.IsLogin())
        {
            NoticePanelScript.CreateAndShow(transform.parent, NoticeType.FbNeedLogin);
        }
        else
        {
            SDKMgr.Instance.faceBook.AskForHeart();
        }
    }
    public void OnBuyClicked()
    {
        AudioManager.instance.PlayButtonSound();
        LifeInfo lifeInfo = DBHandler.instance.GetLifeInfo();
        // When hearts are already full, the method stops here and no gems are spent.
        if (lifeInfo.maxLifeCount == lifeInfo.lifeCount)
        {
            NoticePanelScript.CreateAndShow(transform.parent, NoticeType.HeartFull);
            return;
        }

        int gemCount = DBHandler.instance.GetGemCount();
        if (gemCount < Config.REFILL_HEART_GEM)
        {
            // With too few gems the shop opens, this panel stays open and nothing is deducted.
            ShopScript.CreateAndShow(transform.parent);
        }
        else
        {
            DBHandler.instance.AddGem(-Config.REFILL_HEART_GEM);
            DBHandler.instance.refillAllHeart();
            // This is the same notification name ShopScript observes to rebuild its list and hide
            // its loading marker.
            NotificationCenter.defaultCenter.PostNotification(this, "OnPurchaseDoneNotifycation");
            // The heart-full sound plays 0.1 seconds later, through the coroutine below.
            StartCoroutine(DelayPlayFillHeartSound());
            this.HideAndDestroy();
        }
    }
    IEnumerator DelayPlayFillHeartSound()
    {
        yield return new WaitForSeconds(0.1f);
        AudioManager.instance.PlayHeartFullSound();
    }
}
