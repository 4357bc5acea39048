/*
 * Shows the gem shop and starts in-app purchases. InitAndShow registers for the purchase-done and
 * purchase-failed notifications and hides the template rows. It builds one row per IabScript.GEMS
 * entry by cloning the tempContainer child with the same index. A row click turns on the loading
 * marker and calls Purchase with that row's index. Either notification turns the marker off, and a
 * completed purchase also rebuilds the rows.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopScript : PopPanel
{
    public RectTransform tempContainer;
    public RectTransform scrollContainerRectTransform;
    public RectTransform loading;

    /// <summary>
    /// Cached IabScript.instance, set in InitAndShow before any row can be clicked.
    /// </summary>
    private IabScript mIabScript;

    public static void CreateAndShow(Transform parent)
    {
        if (m_strCurPopPanelName == "Shop")
        {
            return;
        }
        m_strCurPopPanelName = "Shop";

        GameObject cachePopPanel = PopPanelCache.getCachePopPanelGO("ShopPanel");
        GameObject panelGameobject = null;
        if (cachePopPanel != null)
        {
            panelGameobject = GameObject.Instantiate(cachePopPanel);
        }
        else
        {
            panelGameobject = GameObject.Instantiate(Resources.Load<GameObject>("prefabs/Panel/ShopPanel"));
        }

        Transform parentTransform = parent;
        Transform popPanelCanvas = parent.Find("popPanelCanvas");
        if (popPanelCanvas != null)
        {
            parentTransform = popPanelCanvas;
        }
        panelGameobject.transform.SetParent(parentTransform, false);
        ShopScript panelScript = panelGameobject.GetComponent<ShopScript>();
        panelScript.InitAndShow();
    }

    override protected void InitAndShow()
    {
        base.InitAndShow();
        NotificationCenter.defaultCenter.AddObserver(this, "OnPurchaseDoneNotifycation");
        NotificationCenter.defaultCenter.AddObserver(this, "OnPurchaseFailedNotifycation");
        // The template rows stay hidden; only their clones appear in the scroll list.
        this.tempContainer.gameObject.SetActive(false);

        this.mIabScript = IabScript.instance;
        ResetInterface();
    }

    void ResetInterface()
    {
        // Clears rows from an earlier build, so rebuilding after a purchase doesn't duplicate
        // them.
        foreach (RectTransform child in this.scrollContainerRectTransform)
        {
            Destroy(child.gameObject);
        }

        Vector2 pos = new Vector2(0f, 0f);

        for (int i = 0; i < IabScript.GEMS.Length; i++)
        {
            // tempContainer needs at least as many children as GEMS has entries, in the same order
            // as GEMS and PRICE.
            RectTransform rectTransform = (RectTransform)Transform.Instantiate(this.tempContainer.GetChild(i));

            rectTransform.anchoredPosition = pos;
            rectTransform.SetParent(this.scrollContainerRectTransform, false);

            // Rows are 106 pixels apart, starting at y 0.
            pos = pos + new Vector2(0, -106);

            Button btn = rectTransform.GetComponent<Button>();
            Text gemCount = btn.gameObject.transform.Find("Text").gameObject.GetComponent<Text>();
            Text price = btn.gameObject.transform.Find("buybutton/Text").gameObject.GetComponent<Text>();
            gemCount.text = IabScript.GEMS[i].ToString();
            price.text = IabScript.PRICE[i];


            btn.onClick.AddListener(() =>
            {
                this.OnPurshase(btn);
            });
        }

        // The content height covers all rows plus 10. Three packs leave pos.y at -318, giving a
        // height of 328.
        this.scrollContainerRectTransform.sizeDelta =
            new Vector2(530, -pos.y + 10f);
    }
    void OnPurshase(Button sender)
    {        
        AudioManager.instance.PlayButtonSound();
        // The clicked button's position among the container's buttons is used as the product index
        // for Purchase.
        var btns = scrollContainerRectTransform.GetComponentsInChildren<Button>();
        for (int i = 0; i < btns.Length; i++)
        {
            if (sender == btns[i])
            {
                loading.gameObject.SetActive(true);
                this.mIabScript.Purchase(i);
                break;
            }
        }

    }
    public void OnHideClicked()
    {
        AudioManager.instance.PlayButtonSound();
        this.HideAndDestroy();
        NotificationCenter.defaultCenter.RemoveObserver(this);
    }

    void OnDestroy()
    {
        Debug.Log("ShopScript OnDestroy() ");
        // The observer is also removed here, so the panel stops receiving notifications even if it
        // is destroyed without OnHideClicked.
        NotificationCenter.defaultCenter.RemoveObserver(this);
    }

    void OnPurchaseDoneNotifycation()
    {
        this.ResetInterface();
        loading.gameObject.SetActive(false);
    }

    void OnPurchaseFailedNotifycation()
    {
        loading.gameObject.SetActive(false);
    }
}
