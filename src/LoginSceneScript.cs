/*
 * Drives the login scene. The guest button loads the level-select scene directly, while the
 * Facebook button starts a login and shows a loading overlay until notifications report the
 * outcome. Start subscribes to two notifications and hides the Facebook button when a session
 * already exists, and OnDestroy removes the subscriptions.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoginSceneScript : MonoBehaviour {
    public RectTransform loadingUIRectTransform;
    public GameObject fbLoginBtnGameObject;
	void Start () {
        NotificationCenter.defaultCenter.AddObserver(this, "OnFBLoginNotifictation");
        NotificationCenter.defaultCenter.AddObserver(this,"OnSynScoreSuccessNotifictation");

        fbLoginBtnGameObject.SetActive(!SDKMgr.Instance.faceBook.IsLogin());
    }

    void OnDestroy()
    {
        Debug.Log ("LoginScene OnDestroy() ");
        NotificationCenter.defaultCenter.RemoveObserver(this);
    }

    public void OnGuestBtnClicked()
    {
        AudioManager.instance.PlayButtonSound();

        Application.LoadLevel("SelectLevelScene");
        SDKMgr.Instance.PlayerLogin("guest");
    }

    public void OnFbBtnClicked()
    {
        AudioManager.instance.PlayButtonSound();

		Debug.Log("1");
        SDKMgr.Instance.faceBook.LoginFaceBook();
		Debug.Log("2");
        // Moving the overlay to the last sibling draws it above the other UI under the same
        // parent.
        loadingUIRectTransform.SetAsLastSibling();
		Debug.Log("3");
        loadingUIRectTransform.gameObject.SetActive(true);
		Debug.Log("4");
    }

    /// <summary>
    /// This notification also arrives after a successful login. Only a failed login closes the
    /// overlay here; a success waits for the score-sync notification.
    /// </summary>
    public void OnFBLoginNotifictation()
    {
        if (!SDKMgr.Instance.faceBook.IsLogin())
        {
            loadingUIRectTransform.gameObject.SetActive(false);
        }
    }
    //loading数据完成后进入
    public void OnSynScoreSuccessNotifictation()
    {
        Application.LoadLevel("SelectLevelScene");

        loadingUIRectTransform.gameObject.SetActive(false);

        //玩家登入统计点！
        SDKMgr.Instance.PlayerLogin("fblogin");
    }


}
