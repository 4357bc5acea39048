/*
 * Builds a horizontally scrolling leaderboard for one level, from synced friend scores plus the
 * local player's own score, sorted highest first. Show finds the logged-in and not-logged-in
 * panels and wires the login button. It registers for notifications whose names match the handlers
 * below, then calls RankForLevel. A score sync rebuilds the list, an avatar notice refreshes one
 * picture, and login or logout toggles the panels. Rank items are placed so that entry i of
 * mRankInfoList is child i of scrollContent, which the avatar handler relies on. Hide and
 * OnDestroy drop the observer registration.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using SDKHandle;

public class FBTopListScript : MonoBehaviour 
{
	public GameObject RankItemPrefab;
	public RectTransform scrollContent;

	private GameObject mNotLoginPart;
	private GameObject mHasLoginPart;
	private GameObject mInviteLong;

	/// <summary>
	/// Entries for the current level, rebuilt on each RankForLevel; the index matches the child
	/// order of scrollContent.
	/// </summary>
	List<RankInfo> mRankInfoList = new List<RankInfo>();
	/// <summary>
	/// One-based level number; each score list is read at index mLevelNum - 1.
	/// </summary>
	int mLevelNum;

	/// <summary>
	/// Must run before any notification arrives, since the handlers use the two panels found here.
	/// </summary>
	public void Show(int levelNum) 
	{
		mNotLoginPart = transform.Find("NotLogin").gameObject;
		mHasLoginPart = transform.Find("HasLogin").gameObject;

		Button loginButton = mNotLoginPart.transform.Find("FBLoginButton").GetComponent<Button>();
		// Clearing first keeps repeated Show calls from stacking several OnFBClicked handlers on
		// the same button.
		loginButton.onClick.RemoveAllListeners();
		loginButton.onClick.AddListener( () => {OnFBClicked();} );

		NotificationCenter.defaultCenter.AddObserver(this, "OnFBLoginNotifictation");
		NotificationCenter.defaultCenter.AddObserver(this, "OnFBLogoutNotifictation");
		NotificationCenter.defaultCenter.AddObserver(this, "OnAvatarNotifictation");
		NotificationCenter.defaultCenter.AddObserver(this, "OnSynScoreSuccessNotifictation");

		mNotLoginPart.SetActive(!SDKMgr.Instance.faceBook.IsLogin());
		mHasLoginPart.SetActive(SDKMgr.Instance.faceBook.IsLogin());

		mLevelNum = levelNum;

		RankForLevel();
	}

	/// <summary>
	/// When not logged in, or when there is no user id, this returns before clearing anything, so
	/// the items from an earlier build stay on screen.
	/// </summary>
	void RankForLevel() 
	{
		// 如果没有注销则插入
		if (!SDKMgr.Instance.faceBook.IsLogin() || SDKMgr.Instance.faceBook.mUser.MUserID == null)
		{
			return;
		}

		mRankInfoList.Clear();

		// Clears the items and the long invite button from any earlier call, since this runs again
		// on each score sync notification.
		foreach (Transform child in scrollContent)
		{
			GameObject.Destroy(child.gameObject);
		}
		if (mInviteLong != null)
		{
			GameObject.Destroy(mInviteLong);
		}

		foreach (KeyValuePair<string, List<int>> item in SynDataHandler.instance.friendScores)
		{
			string fbid = item.Key;
			List<int> scoreList = item.Value;
			// A friend is ranked only if their list reaches this level, e.g. level 3 needs Count
			// >= 3 and reads scoreList[2].
			if (scoreList.Count >= mLevelNum)
			{
				RankInfo info = new RankInfo();
				info.fbid = fbid;
				info.score = scoreList[mLevelNum - 1];
				mRankInfoList.Add(info);
			}
		}

		// The player's own entry is added only once this level is passed, and its score comes from
		// DBHandler rather than from friendScores.
		if (DBHandler.instance.GetMaxPassedLevel() >= mLevelNum)
		{
			RankInfo info = new RankInfo();
			info.fbid = SDKMgr.Instance.faceBook.mUser.MUserID;
			info.score = DBHandler.instance.GetScore(mLevelNum);
			mRankInfoList.Add(info);
		}

		// Descending by score; List.Sort is not stable, so tied entries have no fixed order.
		mRankInfoList.Sort((RankInfo s1, RankInfo s2) =>
		{
			return s2.score.CompareTo(s1.score);
		});

		// With no entries, the long invite button goes into the logged-in panel instead of the
		// scroll list; it is kept in mInviteLong so the next rebuild destroys it.
		if (mRankInfoList.Count <= 0)
		{
			GameObject inviteLong = GameObject.Instantiate(
				Resources.Load<GameObject>("prefabs/UI/RankInviteLong"));
			Button inviteLongButton = inviteLong.GetComponent<Button>();
			inviteLongButton.onClick.AddListener( () => {OnInviteClicked();} );
			inviteLong.transform.SetParent(mHasLoginPart.transform, false);
			mInviteLong = inviteLong;
			return;
		}

		// 200 units per entry plus 200 for the short invite button, e.g. 3 entries give a width of
		// 800.
		scrollContent.sizeDelta = new Vector2(mRankInfoList.Count * 200 + 200, scrollContent.sizeDelta.y);

		for (int i = 0; i < mRankInfoList.Count; ++i)
		{
			RankInfo info = mRankInfoList[i];
			string fbid = info.fbid;

			RectTransform rankItemRectTransform = GameObject.Instantiate(RankItemPrefab).GetComponent<RectTransform>();
			rankItemRectTransform.SetParent(scrollContent, false);
			rankItemRectTransform.anchoredPosition = new Vector2(200 * i, -57.0f);

			RawImage avatar = rankItemRectTransform.Find("Avatar").GetComponent<RawImage>();
			Text rankText = rankItemRectTransform.Find("RankNumber").GetComponent<Text>();
			Text fbnameText = rankItemRectTransform.Find("FBName").GetComponent<Text>();
			Text scoreText = rankItemRectTransform.Find("Score").GetComponent<Text>();

			rankText.text = (i + 1).ToString();
			scoreText.text = info.score.ToString();

			// Uses the player's own data when the id is theirs, otherwise the friends entry for
			// that id.
			FaceBookUserData user = (fbid == SDKMgr.Instance.faceBook.mUser.MUserID) ? SDKMgr.Instance.faceBook.mUser : SDKMgr.Instance.faceBook.friends[fbid];
			// The avatar may not be downloaded yet; it stays null until OnAvatarNotifictation
			// fills it in.
			avatar.texture = SDKMgr.Instance.faceBook.avatars.ContainsKey(fbid) ? SDKMgr.Instance.faceBook.avatars[fbid] : null;
			fbnameText.text = user.Name;
		}

		GameObject inviteShort = GameObject.Instantiate(
			Resources.Load<GameObject>("prefabs/UI/RankInviteShort"));
		RectTransform inviteShortRectTransform = inviteShort.GetComponent<RectTransform>();
		// Placed just after the last item, e.g. 3 entries give x = 610.
		inviteShortRectTransform.anchoredPosition = new Vector2(200 * mRankInfoList.Count + 10, -5.0f);
		Button inviteShortButton = inviteShort.GetComponent<Button>();
		inviteShortButton.onClick.AddListener( () => {OnInviteClicked();} ); 
		inviteShort.transform.SetParent(scrollContent, false);
	}

	public void OnSynScoreSuccessNotifictation()
	{
		RankForLevel();
	}

	/// <summary>
	/// Finds the first entry with the notified id and sets the avatar on child i of scrollContent;
	/// it depends on the ordering set up in RankForLevel.
	/// </summary>
	public void OnAvatarNotifictation(NotificationCenter.Notification notification)
	{
		string fbid = (string)notification.data["id"];
		for (int i = 0; i < mRankInfoList.Count; ++i)
		{
			RankInfo info = mRankInfoList[i];
			if (info.fbid == fbid) 
			{
				Transform rankItemTransform = scrollContent.GetChild(i);
				RawImage avatar = rankItemTransform.Find("Avatar").GetComponent<RawImage>();
				FaceBookUserData user = (fbid == SDKMgr.Instance.faceBook.mUser.MUserID) ? SDKMgr.Instance.faceBook.mUser : SDKMgr.Instance.faceBook.friends[fbid];
				avatar.texture = SDKMgr.Instance.faceBook.avatars.ContainsKey(fbid) ? SDKMgr.Instance.faceBook.avatars[fbid] : null;
				break;
			}
		}
	}

	public void OnFBLoginNotifictation()
	{
		// Only toggles the panels; the list itself is rebuilt when the score sync notification
		// arrives.
		mNotLoginPart.SetActive(!SDKMgr.Instance.faceBook.IsLogin());
		mHasLoginPart.SetActive(SDKMgr.Instance.faceBook.IsLogin());
	}

	public void OnFBLogoutNotifictation()
	{
		mNotLoginPart.SetActive(true);
		mHasLoginPart.SetActive(false);
	}


	public void Hide() 
	{
		NotificationCenter.defaultCenter.RemoveObserver(this);
	}

	public void OnFBClicked() 
	{
		AudioManager.instance.PlayButtonSound();
		SDKMgr.Instance.faceBook.LoginFaceBook();
	}


	void OnDestroy()
	{
		Debug.Log("FBTopList OnDestroy() ");
		NotificationCenter.defaultCenter.RemoveObserver(this);
	}
	
	
	public void OnInviteClicked() 
	{
		AudioManager.instance.PlayButtonSound();
		if (!SDKMgr.Instance.faceBook.IsLogin())
		{
			NoticePanelScript.CreateAndShow (transform.parent, NoticeType.FbNeedLogin);
		}
		else
		{
			SDKMgr.Instance.faceBook.AskForHeart();
		}
	}
}
