using UnityEngine;

/// <summary>
/// Sells gem packs through the store's billing service. A paid pack adds its gems and posts
/// OnPurchaseDoneNotifycation; anything else posts OnPurchaseFailedNotifycation.
/// </summary>
public class IabScript : MonoBehaviour {

    public static IabScript instance = null;

    // GEMS[i] is sold for PRICE[i].
    public static int[] GEMS = { 100, 550, 1200 };
    public static string[] PRICE = { "$0.99", "$4.99", "$9.99" };

    void Awake()
    {
        instance = this;
    }

    public void Purchase(int index)
    {
        int gems = GEMS[index];
        BillingService.Purchase("gems_" + gems, (bool paid) => {
            if (paid)
            {
                DBHandler.instance.AddGem(gems);
                NotificationCenter.defaultCenter.PostNotification(this, "OnPurchaseDoneNotifycation");
            }
            else
            {
                NotificationCenter.defaultCenter.PostNotification(this, "OnPurchaseFailedNotifycation");
            }
        });
    }
}
