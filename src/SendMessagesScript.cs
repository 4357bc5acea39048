/*
 * Lists the player's pending Facebook heart messages as checkable rows and acts on the checked
 * ones. InitAndShow rebuilds the rows from the handler's message dictionary and keeps mMessages in
 * the same order as the scroll content's children. So child i stands for mMessages[i], and both
 * OnSendClicked and OnAvatarNotifictation rely on that index match. Sending adds a life for each
 * checked gift, sends a heart back to each checked asker and deletes every checked message. The
 * panel observes avatar notifications while open and removes itself as observer on close or send.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SendMessagesScript : PopPanel
{
    /// <summary>
    /// Row pitch in pixels, used both to place rows and to size the scroll content.
    /// </summary>
    public int messageRectHeight = 120;

    public RectTransform scrollContent;
    public GameObject messageButtonPrefab;
    public Sprite m_mailHeartSprite;

    public GameObject checkAllGameObject;

    /// <summary>
    /// Messages in display order, kept parallel to scrollContent's children.
    /// </summary>
    private List<SDKHandle.FaceBookMessage> mMessages = new List<SDKHandle.FaceBookMessage>();
    /// <summary>
    /// Sender ids collected during one send. It is cleared at the start of each send.
    /// </summary>
    private List<string> mToList = new List<string>();

    public static void CreateAndShow(Transform parent)
    {
        if (m_strCurPopPanelName == "SendMessages")
        {
            return;
        }
        m_strCurPopPanelName = "SendMessages";

        GameObject cachePopPanel = PopPanelCache.getCachePopPanelGO("MessagesPanel");
        GameObject panelGameobject = null;
        if (cachePopPanel != null)
        {
            panelGameobject = GameObject.Instantiate(cachePopPanel);
        }
        else
        {
            panelGameobject = GameObject.Instantiate(Resources.Load<GameObject>("prefabs/Panel/MessagesPanel"));
        }

        Transform parentTransform = parent;
        Transform popPanelCanvas = parent.Find("popPanelCanvas");
        if (popPanelCanvas != null)
        {
            parentTransform = popPanelCanvas;
        }
        panelGameobject.transform.SetParent(parentTransform, false);
        SendMessagesScript panelScript = panelGameobject.GetComponent<SendMessagesScript>();
        panelScript.InitAndShow();
    }

    override protected void InitAndShow()
    {
        base.InitAndShow();

        mMessages.Clear();

        // mMessages is empty at this point, so the check-all marker starts hidden.
        checkAllGameObject.SetActive(mMessages.Count > 0);
        // Rows from an earlier build are removed before the new ones are created.
        foreach (Transform child in scrollContent.transform)
        {
            GameObject.Destroy(child.gameObject);
        }

        // Scrolls back to the top and sizes the content to hold every row. With 4 messages and the
        // default 120, the height is 480.
        scrollContent.anchoredPosition = new Vector2(0, 0);
        int nCount = SDKMgr.Instance.faceBook.message.Count;
        scrollContent.sizeDelta = new Vector2(scrollContent.sizeDelta.x, messageRectHeight * nCount);

        int i = 0;
        Sprite mailSprite = Resources.Load<Sprite>("ui/mainui_mail");
        foreach (KeyValuePair<string, SDKHandle.FaceBookMessage> messagePair in SDKMgr.Instance.faceBook.message)
        {
            SDKHandle.FaceBookMessage msg = messagePair.Value;
            mMessages.Add(msg);
            RectTransform rt = GameObject.Instantiate(messageButtonPrefab).GetComponent<RectTransform>();
            rt.SetParent(scrollContent.transform, false);
            // Rows stack downward under a 5-pixel top margin: row 0 at y -5, row 1 at -125, row 2
            // at -245.
            rt.anchoredPosition = new Vector2(0, -5 - messageRectHeight * i);

            Button messageButton = rt.GetComponent<Button>();
            // The lambda captures this iteration's own Button, so each click toggles that row's
            // check mark.
            messageButton.onClick.AddListener(() =>
            {
                OnMessageClicked(messageButton);
            });

            Text from = rt.Find("FromName").GetComponent<Text>();
            Text description = rt.Find("Description").GetComponent<Text>();
            Image mailImage = rt.Find("Image").GetComponent<Image>();

            from.text = msg.fromName;
            // A message whose data contains FB_SENDHEART_KEY is a gift. Any other message is a
            // request and gets the mail sprite.
            if (msg.data.IndexOf(Config.FB_SENDHEART_KEY) >= 0)
            {
                description.text = "gave you one heart!";
            }
            else
            {
                description.text = "asked you for one heart!";
                mailImage.overrideSprite = mailSprite;
            }

            string id = msg.from;
            RawImage avatar = rt.Find("AvatarImage").GetComponent<RawImage>();
            // Avatars not downloaded yet are left empty; OnAvatarNotifictation fills them in
            // later.
            avatar.texture = SDKMgr.Instance.faceBook.avatars.ContainsKey(id)
                ? SDKMgr.Instance.faceBook.avatars[id] 
                : null;

            i++;
        }
        AudioManager.instance.PlayPopWindowSoundWithDelay(0.1f);
        NotificationCenter.defaultCenter.AddObserver(this, "OnAvatarNotifictation");
    }
    public void OnCloseClicked()
    {
        HideAndDestroy();
        NotificationCenter.defaultCenter.RemoveObserver(this);
        AudioManager.instance.PlayButtonSound();
    }
    public void OnMessageClicked(Button sender)
    {
        AudioManager.instance.PlayButtonSound();
        GameObject check = sender.transform.Find("CheckImage").gameObject;
        // A row counts as selected exactly when its CheckImage is active, so this toggles the
        // selection.
        check.SetActive(!check.activeInHierarchy);
    }
    public void OnCheckAllClicked()
    {
        AudioManager.instance.PlayButtonSound();
        // Flips the check-all marker, then sets every row to match it. Rows checked one by one are
        // overwritten.
        checkAllGameObject.SetActive(!checkAllGameObject.activeInHierarchy);
        foreach (Transform child in scrollContent.transform)
        {
            GameObject check = child.Find("CheckImage").gameObject;
            check.SetActive(checkAllGameObject.activeInHierarchy);
        }
    }
    public void OnSendClicked()
    {
        AudioManager.instance.PlayButtonSound();
        int i = 0;
        mToList.Clear();
        foreach(Transform child in scrollContent.transform)
        {
            GameObject check = child.Find("CheckImage").gameObject;
            if(check.activeInHierarchy)
            {
                // Index i counts every child, checked or not, so it stays aligned with mMessages.
                SDKHandle.FaceBookMessage msg = mMessages[i];
                if (msg.data.IndexOf(Config.FB_SENDHEART_KEY) >= 0)   // send heart msg
                {
                    // A gift gives the heart to the player.
                    DBHandler.instance.addOneLife();
                }
                else
                {
                    // A request queues its sender to receive a heart back.
                    mToList.Add(msg.from);
                }
                SDKMgr.Instance.faceBook.DeleteMessage(msg.messageId);
            }
            i++;
        }

        // All replies go out in one SendHeart call. Nothing is sent when no request was checked.
        if (mToList.Count > 0)
        {
            SDKMgr.Instance.faceBook.SendHeart(mToList.ToArray());
        }

        HideAndDestroy();
        NotificationCenter.defaultCenter.RemoveObserver(this);
    }

    public void OnAvatarNotifictation(NotificationCenter.Notification notification)
    {
        // The notification carries the sender id under the "id" key.
        string fromId = (string)notification.data["id"];

        // Every row from that sender is updated, because one sender may have several messages.
        for (int i = 0; i < mMessages.Count; i++)
        {
            SDKHandle.FaceBookMessage message = mMessages[i];
            if (message.from == fromId)
            {
                Transform messageButton = scrollContent.GetChild(i);
                RawImage avatar = messageButton.Find("AvatarImage").GetComponent<RawImage>();

                Texture texture = SDKMgr.Instance.faceBook.avatars.ContainsKey(fromId)
                    ? SDKMgr.Instance.faceBook.avatars[fromId]
                    : null;
                avatar.texture = texture;

            }
        }
    }
}
