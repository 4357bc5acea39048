/*
 * Keeps one lazily created instance that forwards game events to same-named or similarly named
 * Java methods on the current Android activity, and exposes a Facebook handler. Each event method
 * fetches the activity, calls it and disposes the proxy at the end of its block. On other
 * platforms the calls do nothing.
 */
using UnityEngine;

public class SDKMgr
{
    private static SDKMgr instance;


    private SDKMgr()
    {
    }

    public static SDKMgr Instance
    {
        get
        {
            // The first access creates the instance, and later accesses reuse it.
            if (instance == null)
            {
                instance = new SDKMgr();
            }
            return instance;
        }
    }

    public SDKHandle.FaceBookHandler faceBook
    {
        get{
            return SDKHandle.FaceBookHandler.instance;
        }
    }

    #region Android Method

    /// <summary>
    /// This looks up the current activity on each call and works only on Android; the caller
    /// disposes it.
    /// </summary>
    private AndroidJavaObject GetJaveObj()
    {
        using AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        // The UnityPlayer class proxy is disposed when this method returns, but the returned
        // activity object stays valid.
        AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");

        return jo;
    }

    //设置关卡状态
    public void SetLevState(int _lev_state,int _lev_num)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            using AndroidJavaObject jo = GetJaveObj();
            // The level number goes across as a string while the state stays an int, so the Java
            // method must take (int, String).
            jo.Call("SetLevState",_lev_state, _lev_num.ToString());
        }
    }

    //用户登陆
    public void PlayerLogin(string _player_id)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            using AndroidJavaObject jo = GetJaveObj();
            jo.Call("PlayerLogin", _player_id);
        }
    }

    //用户退出
    public void PlayerLogout()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            using AndroidJavaObject jo = GetJaveObj();
            jo.Call("PlayerLogOut");
        }
    }

    //设置玩家拥有道具
    public void UserItem(uMengItemData _item_data)
    {
        if(Application.platform == RuntimePlatform.Android)
        {
            using AndroidJavaObject jo = GetJaveObj();
            // Arguments go in the order name, count, price as String, int and double, which the
            // Java signature must match.
            jo.Call("UserItem", _item_data.itemName, _item_data.itemNum, _item_data.itemPrice);
        }
    }

    //玩家购买道具
    public void BuyItem(uMengItemData _item_data)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            using AndroidJavaObject jo = GetJaveObj();
            jo.Call("BuyItem", _item_data.itemName, _item_data.itemNum, _item_data.itemPrice);
        }
    }

    //玩家获道具得奖励
    public void ItemBonus(int _award_item_num)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            using AndroidJavaObject jo = GetJaveObj();
            // The Java method is named AwardItemBonus, which differs from this C# method's name.
            jo.Call("AwardItemBonus", _award_item_num);
        }
    }
    #endregion

    /// <summary>
    /// Holds the fields that UserItem and BuyItem read.
    /// </summary>
    public class uMengItemData
    {
        public string itemName;
        //数量
        public int itemNum;
        //现价
        public double itemPrice;
    }
}
