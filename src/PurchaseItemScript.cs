/*
 * Sells a fixed count of one booster for a fixed gem price, both taken from Config. CreateAndShow
 * guards against a second copy, clones the cached copy or loads the prefab, parents it, stores the
 * item key and fills the description after InitAndShow. Buying checks the gem count first, then
 * takes the gems, adds the items, posts OnGameItemChangedNotification and closes.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Buys a booster with gems when none is left. With too few gems the shop opens on top.
/// </summary>
public class PurchaseItemScript : PopPanel
{
    public Text descriptionText;

    private string mGameItemKey;

    public static void CreateAndShow(Transform parent, string gameItemKey)
    {
        if (m_strCurPopPanelName == "PurchaseItem")
        {
            return;
        }
        m_strCurPopPanelName = "PurchaseItem";

        GameObject cachePopPanel = PopPanelCache.getCachePopPanelGO("PurchaseItemPanel");
        GameObject panelGameobject = null;
        if (cachePopPanel != null)
        {
            panelGameobject = GameObject.Instantiate(cachePopPanel);
        }
        else
        {
            panelGameobject = GameObject.Instantiate(Resources.Load<GameObject>("prefabs/Panel/PurchaseItemPanel"));
        }

        Transform parentTransform = parent;
        Transform popPanelCanvas = parent.Find("popPanelCanvas");
        if (popPanelCanvas != null)
        {
            parentTransform = popPanelCanvas;
        }
        panelGameobject.transform.SetParent(parentTransform, false);
        PurchaseItemScript panelScript = panelGameobject.GetComponent<PurchaseItemScript>();
        panelScript.mGameItemKey = gameItemKey;
        panelScript.InitAndShow();
        panelScript.descriptionText.text = string.Format("Buy {0} for {1} gems?", Config.GAMEITEM_BUY_COUNT, Config.GAMEITEM_PRICE);
    }

    public void OnBuyClicked()
    {
        AudioManager.instance.PlayButtonSound();
        // For example, with a price of 10 and 9 gems the shop opens, and this panel stays open
        // beneath it without changing any count.
        if (DBHandler.instance.GetGemCount() < Config.GAMEITEM_PRICE)
        {
            ShopScript.CreateAndShow(transform.parent);
            return;
        }

        DBHandler.instance.AddGem(-Config.GAMEITEM_PRICE);
        DBHandler.instance.AddGameItem(mGameItemKey, Config.GAMEITEM_BUY_COUNT);
        // Sent after both counts change, so handlers that read them see the new values. It carries
        // null data.
        NotificationCenter.defaultCenter.PostNotification(this, "OnGameItemChangedNotification");
        this.HideAndDestroy();
    }

    public void OnCloseClicked()
    {
        AudioManager.instance.PlayButtonSound();
        this.HideAndDestroy();
    }
}
