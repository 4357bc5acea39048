/*
 * Builds the level-select map and runs its per-visit flow. Start clones each template level button
 * into the real container, greys out levels past the highest passed one and shows earned stars. It
 * then places friend and player avatars, sets the scroll position, and branches on
 * RamData.enterSelectLevel. That branch plays the pass-level chain (star pop-ins, then the avatar
 * move, then the unlock effect and start panel), the star-only pop-ins, or the retry panels. Two
 * coroutines refresh the heart and climb countdowns each second, and notification handlers update
 * gems, messages and avatars. The static scroll position is saved in OnDestroy and restored on the
 * next load.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

public class SelectLevelScript : MonoBehaviour 
{
	public Texture miceTexture;
	public RectTransform tempLevelsContainer;
	public RectTransform levelsContainer;
	public RectTransform avatarsContainer;
	public GameObject avatarPrefab;
	public RectTransform selfAvatarRectTransform;
	public RectTransform scrollContent;
	public ParticleSystem newLevelParticle;
	public RectTransform currentLevelEffect;
	public GameObject watchVideoGameObject;
	public GameObject feedBackGameObject;
    public RectTransform m_trClimbButton;
    public Text m_ClimbCountDownText;
    /// <summary>
    /// End of the climb event, set in Start to the parsed stored climb time plus three days;
    /// updateClimbCountDown counts down to it.
    /// </summary>
    private DateTime m_curClimbEndTime;

	public Sprite soundOffSprite;
	public Sprite musicOffSprite;

	private Text mGemCountText;
	private Text mHeartCountText;
	private GameObject mInfinityLogo;
	private Text mHeartCountDownText;
	private Text mMessageCountText;
	private GameObject mSettingContainer;
	private Animator mSettingAnimator;
	private Button mSettingButton;
	private Button mInfoButton;
	private Button mMusicButton;
	private Button mSoundButton;
	private GraphicRaycaster mGraphicRaycaster;
	/// <summary>
	/// Friend avatar objects created by SetFriendsAvatar, keyed by friend id, so
	/// OnAvatarNotifictation can swap their texture and logout can destroy them.
	/// </summary>
	private Dictionary<string, RectTransform> mFriendAvatarDict = new Dictionary<string, RectTransform>();
	/// <summary>
	/// Anchored positions of the template level buttons in child order, so entry n belongs to level
	/// n+1. They are copied in Start before the template container is destroyed, and avatar and
	/// effect placement reads them afterwards.
	/// </summary>
	private List<Vector2> mLevelsPosition = new List<Vector2>();
	private Material mNormalMaterial;
	private Material mGrayMaterial;

	/// <summary>
	/// Offset from a level button's position to where an avatar sits above it.
	/// </summary>
	private readonly static Vector2 kAvatarOffset = new Vector2(0, 70);
	private int mIsShowHash = Animator.StringToHash("isShow");

	/// <summary>
	/// Static so it outlives this scene object: OnDestroy stores the scroll offset and
	/// SetSelfAvatarAndMapPos restores it on the next load. It is null until the first OnDestroy.
	/// </summary>
	private static Vector2? mScrollContentPosition = null;

	/// <summary>
	/// Runs before Start, so both materials are ready when Start greys or restores the level
	/// buttons.
	/// </summary>
	private void Awake()
	{
		Config.EDITOR_FLAG = false;

		mNormalMaterial = Resources.Load("Materials/ui_default") as Material;
		mGrayMaterial = Resources.Load("Materials/ui_gray") as Material;

		RamData.m_bClimbFlag = false;
	}

	#region Unity LifeCircle

	void Start () 
	{
		mGemCountText = GameObject.Find("GemCountText").GetComponent<Text>();
		mHeartCountText = GameObject.Find("HeartCountText").GetComponent<Text>();
		mInfinityLogo = GameObject.Find("InfinityLogo");
		mHeartCountDownText = GameObject.Find("HeartCountDownText").GetComponent<Text>();
		mMessageCountText = GameObject.Find("MessageCountText").GetComponent<Text>();

		mSettingContainer = GameObject.Find("SettingContainer");
		mSettingAnimator = mSettingContainer.GetComponent<Animator>();
		mSettingAnimator.enabled = true;
		mSettingButton = GameObject.Find("Button_setting").GetComponent<Button>();
		mInfoButton = GameObject.Find("Button_info").GetComponent<Button>();
		mMusicButton = GameObject.Find("Button_music").GetComponent<Button>();
		mSoundButton = GameObject.Find("Button_sound").GetComponent<Button>();
		// A null overrideSprite shows the button's normal sprite; the off sprite replaces it only
		// while the setting is off.
		mMusicButton.image.overrideSprite = DBHandler.instance.musicOn ? null : musicOffSprite;
		mSoundButton.image.overrideSprite = DBHandler.instance.soundOn ? null : soundOffSprite;

		mGraphicRaycaster = gameObject.GetComponent<GraphicRaycaster>();

		mGemCountText.text = DBHandler.instance.GetGemCount() + "";
		// The message badge is hidden when there are no messages.
		mMessageCountText.transform.parent.gameObject.SetActive(SDKMgr.Instance.faceBook.message.Count != 0);
		mMessageCountText.text = SDKMgr.Instance.faceBook.message.Count + "";

		int maxPassedLevel = DBHandler.instance.GetMaxPassedLevel();
		// Runs i from 0 to MAX_LEVEL_COUNT inclusive, so the template container must hold
		// MAX_LEVEL_COUNT + 1 children, and index i is level i + 1. With maxPassedLevel 3, indices
		// 0 to 3 get the normal look and 4 onward are greyed.
		for (int i = 0; i <= Config.MAX_LEVEL_COUNT; ++i)
        {
			RectTransform tempLevelRt = tempLevelsContainer.GetChild(i).GetComponent<RectTransform>();
			mLevelsPosition.Add(tempLevelRt.anchoredPosition);
			// Clones the template instead of moving it, because the template container is
			// destroyed once the loop ends.
			RectTransform levelRt = Instantiate<RectTransform>(tempLevelsContainer.GetChild(i).GetComponent<RectTransform>());
			levelRt.anchoredPosition = tempLevelRt.anchoredPosition;
			levelRt.SetParent(levelsContainer, false);
			Button btn = levelRt.GetComponent<Button>();
			Image btnImage = levelRt.GetComponent<Image>();
			// btn is declared inside the loop, so each listener captures its own button.
			// OnLevelClicked recovers the level number by finding that button among the
			// container's buttons.
			btn.onClick.AddListener(() => 
			{
				OnLevelClicked(btn);
			});
			
			Text levelText = levelRt.Find("LevelText").GetComponent<Text>();
			GameObject star = levelRt.Find("StarsContainer").gameObject;

			if (i > maxPassedLevel)
			{
				// Locked levels are greyed, and their button stays clickable only while
				// Config.RELEASE_VERSION is false.
				btnImage.material = mGrayMaterial;
				btn.enabled = !Config.RELEASE_VERSION;
			}
			else if (RamData.enterSelectLevel == EnterSelectLevel.PassNewLevel && i == maxPassedLevel)
			{
				// After passing a new level, the just-unlocked level at index maxPassedLevel
				// starts grey with no stars set. PlayMoveAvatarAnimation switches it to the normal
				// material when the avatar arrives.
				btnImage.material = mGrayMaterial;
				btn.enabled = true;
			}
			else
			{
				btnImage.material = mNormalMaterial;
				btn.enabled = true;

				// Scores and star thresholds are looked up by 1-based level number, hence i + 1.
				int myscore = DBHandler.instance.GetScore(i + 1);
				int passstar = LevelDropParamLoader.getInstance().getStarByScore(i + 1, myscore);
				// The level just played shows only its earlier best; its new stars pop in later.
				if (i + 1 == RamData.level && (RamData.enterSelectLevel == EnterSelectLevel.PassNewLevel || RamData.enterSelectLevel == EnterSelectLevel.MoreStars))
				{
					// For example, if the old best was 1 star and this run earned 3, the button
					// shows 1 here and PlayButtonStarAnimation pops in stars 2 and 3.
					passstar = RamData.lastBestStarCount;
				}
				// Turns on the first passstar of the three star children; a passstar of 2 shows
				// children 0 and 1.
				for (int l = 0; l < 3; ++l)
				{
					star.transform.GetChild(l).gameObject.SetActive(passstar > l ? true : false);
				}
			}

			levelText.text = (i + 1).ToString();
		}

		// Safe to destroy only now, after every position was copied into mLevelsPosition.
		Destroy(tempLevelsContainer.gameObject);

		SDKMgr.Instance.faceBook.CheckIncomingMessage();
		// Runs after the loop because avatar placement indexes mLevelsPosition.
		SetFriendsAvatar();

		SetSelfAvatarAndMapPos();

		if (RamData.enterSelectLevel == EnterSelectLevel.PassNewLevel)
		{
			// PlayPassLevelAnimation starts the chain that ends with the next level's start panel
			// and re-enabled input.
			PlayPassLevelAnimation();
		}
		else if (RamData.enterSelectLevel == EnterSelectLevel.MoreStars)
		{
			// MoreStars replays only the star pop-ins for RamData.level, using the star count of
			// its stored score.
			int score = DBHandler.instance.GetScore(RamData.level);
			int passstar = LevelDropParamLoader.getInstance().getStarByScore(RamData.level, score);
			PlayButtonStarAnimation(passstar);
		}
		else if (RamData.enterSelectLevel == EnterSelectLevel.Retry)
		{
			int life = DBHandler.instance.GetLifeInfo().lifeCount;
            // With no lives and no unlimited life, the refill panel opens instead of the start
            // panel for the retried level.
            if (life <= 0 && !DBHandler.instance.CheckUnlimitedLife())
            {
                RefillHeartScript.CreateAndShow(transform);
            }
            else
            {
                List<TargetInfo> targetInfos = LevelTargetInfoLoader.getInstance().getLevelTargetParams(RamData.level);
                StartPanelScript.CreateAndShow(transform, targetInfos, RamData.level);
            }	
		}

		AudioManager.instance.SetMusicMute(!DBHandler.instance.musicOn);
		AudioManager.instance.SetSoundMute(!DBHandler.instance.soundOn);
		AudioManager.instance.PlayMapMusic();

		// Observers are registered by method name, and OnDestroy removes this object from all of
		// them.
		NotificationCenter.defaultCenter.AddObserver(this, "OnFBLoginNotifictation");
		NotificationCenter.defaultCenter.AddObserver(this, "OnFBLogoutNotifictation");
		NotificationCenter.defaultCenter.AddObserver(this, "OnAvatarNotifictation");
		NotificationCenter.defaultCenter.AddObserver(this, "OnPurchaseDoneNotifycation");
		NotificationCenter.defaultCenter.AddObserver(this, "OnSynScoreSuccessNotifictation");
		NotificationCenter.defaultCenter.AddObserver(this, "OnMessageNotifictation");
		NotificationCenter.defaultCenter.AddObserver(this, "OnWatchVideoDoneNotifycation");
		NotificationCenter.defaultCenter.AddObserver(this, "OnVideoLoadEventNotifycation");
		NotificationCenter.defaultCenter.AddObserver(this, "OnFeedbackRewardNotifycation");
		NotificationCenter.defaultCenter.AddObserver(this, "OnRatedNotifycation");

		// create the pop panel cache and cache it.
        if (!EffectCache.m_bInitedFlag)
        {
            // Both caches are built once under the DontDestroy object and guarded by their init
            // flags, so loading this scene again does not rebuild them.
            GameObject objDontDestroy = GameObject.Find("DontDestroy");
            EffectCache.createEffectCache(objDontDestroy.transform);
        }

		if (!PopPanelCache.m_bInitedFlag)
		{
			GameObject objDontDestroy = GameObject.Find("DontDestroy");
			PopPanelCache.createPopPanelCache(objDontDestroy.transform);
		}

        // 更新生命状态
        StartCoroutine(updateLifeInfo());

        // The climb button appears only while climbing is enabled, and its countdown ends three
        // days after the stored climb time.
        if( DBHandler.instance.isClimbEnable() )
        {
            m_trClimbButton.gameObject.SetActive(true);
            // 获取爬塔倒数时间
            string strDate = DBHandler.instance.getClimbCurTimeStr();
            // DateTime.Parse throws a FormatException if the stored string cannot be parsed.
            DateTime thatDay = DateTime.Parse(strDate);
            m_curClimbEndTime = thatDay.AddDays(3);

            StartCoroutine(updateClimbCountDown());
        }
        else
        {
            m_trClimbButton.gameObject.SetActive(false);
        }
	}

    // 每隔一秒进行刷新操作
    private IEnumerator updateClimbCountDown()
    {
        // Refreshes the climb label once a second until the end time passes.
        bool bTimeUp = false;
        while (true)
        {
            DateTime nowTime = DateTime.Now;
            TimeSpan timeSpan = m_curClimbEndTime - nowTime;

            // Once the end time has passed, the span is negative and so is at least one component;
            // 1.5 s late gives Seconds = -1. The button is then hidden and the loop ends.
            if (timeSpan.Days < 0 || timeSpan.Hours < 0 || timeSpan.Minutes < 0 || timeSpan.Seconds < 0)
            {
                m_trClimbButton.gameObject.SetActive(false);
                bTimeUp = true;
                break;
            }

            // Shows a clock during the final day and day counts before that. With 1 day 5 hours
            // left, Days is 1 and the label reads "2 days left"; with 3 hours left, it reads
            // "03:00:00".
            String strInfo = string.Format("{0:00}:{1:00}:{2:00}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
            if (timeSpan.Days == 2)
            {
                strInfo = "3 days left";
            }
            else if (timeSpan.Days == 1)
            {
                strInfo = "2 days left";
            }

            m_ClimbCountDownText.text = strInfo;

            yield return new WaitForSeconds(1.0f);
        }

        if (bTimeUp)
        {
            yield break;
        }
    }

	// 每隔一秒进行刷新操作
	private IEnumerator updateLifeInfo()
	{
		// Polls the life state once a second for as long as this object lives.
		while (true)
		{
			LifeInfo lifeInfo = DBHandler.instance.GetLifeInfo();
			if (DBHandler.instance.CheckUnlimitedLife())
			{
				mHeartCountText.gameObject.SetActive(false);
				mInfinityLogo.SetActive(true);
				int unlimitedSec = DBHandler.instance.GetUnlimitedLifeSec();
				// Formats the unlimited-life seconds as h:mm:ss; 3725 s gives 1, then 62 - 60 = 2,
				// then 5, so "1:02:05".
				mHeartCountDownText.text = string.Format("{0}:{1:00}:{2:00}", unlimitedSec / 3600, unlimitedSec/60 - unlimitedSec / 3600*60, unlimitedSec % 60);
			}
			else
			{
				mHeartCountText.gameObject.SetActive(true);
				mInfinityLogo.SetActive(false);
				mHeartCountText.text = lifeInfo.lifeCount.ToString();
				// "FULL" is shown only when the count equals the maximum; any other count shows
				// the refill timer.
				if (lifeInfo.maxLifeCount == lifeInfo.lifeCount)
				{
					mHeartCountDownText.text = "FULL";
				}
				else
				{
					// Time left until the next heart is LIFE_INCREASE_SEC - recoverSec, shown as
					// m:ss; 65 s left shows "1:05".
					mHeartCountDownText.text = string.Format("{0}:{1:00}", (Config.LIFE_INCREASE_SEC - lifeInfo.recoverSec) / 60, (Config.LIFE_INCREASE_SEC - lifeInfo.recoverSec) % 60);
				}
			}
			
			yield return new WaitForSeconds(1f);
		}
	}

	/// <summary>
	/// While the settings panel is in its shown state, any press is raycast against the UI, and the
	/// panel closes unless the press landed on it or on its button.
	/// </summary>
	private void Update()
	{
		if (Input.GetMouseButton(0) || Input.touchCount == 1)
		{
			if (mSettingAnimator.GetCurrentAnimatorStateInfo(0).IsName("ShowSetting"))
			{
				PointerEventData eventData = new PointerEventData(EventSystem.current);
				if (Input.GetMouseButton(0))
				{
					eventData.position = Input.mousePosition;
				}
				else
				{
					eventData.position = Input.touches[0].position;
				}

				List<RaycastResult> results = new List<RaycastResult>();
				EventSystem.current.RaycastAll(eventData, results);

				bool isHide = true;
				foreach (var res in results)
				{
					// && binds tighter than ||: the panel stays open for a hit on a child of the
					// settings container other than the info button, or a hit on the settings
					// button itself.
					if (res.gameObject.transform.parent.gameObject == mSettingContainer && res.gameObject != mInfoButton.gameObject || res.gameObject == mSettingButton.gameObject)
					{
						isHide = false;
					}
				}

				mSettingAnimator.SetBool(mIsShowHash, !isHide);
			}
		}

		// Escape backs out of the topmost pop panel, or offers to quit when no panel is open.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			if (PopPanel.popPanels.Count > 0)
			{
				PopPanel pop = PopPanel.popPanels.Peek();
				pop.Back();
			}
			else
			{
				NoticePanelScript.CreateAndShow(transform, NoticeType.QuitGame);
			}
		}
	}
	

	private void OnApplicationPause(bool pauseStatus)
	{
	}


	private void OnDestroy()
	{
		Debug.Log("selectLevel OnDestroy() ");

		NotificationCenter.defaultCenter.RemoveObserver(this);

		// Saved here so the next load of this scene restores the same scroll offset.
		mScrollContentPosition = scrollContent.anchoredPosition;
	}

	#endregion

	#region UI Ctrl

	/// <summary>
	/// Puts the player's avatar and the level highlight on the level at index maxPassedLevel and
	/// sets the map scroll.
	/// </summary>
	private void SetSelfAvatarAndMapPos()
	{
		int curLevel = DBHandler.instance.GetMaxPassedLevel();
		Vector2 playerAvatarLevelPosition = mLevelsPosition[curLevel];
		// On the first visit, or after passing a new level, the map centres on that level instead
		// of restoring the saved offset.
		if (mScrollContentPosition == null || RamData.enterSelectLevel == EnterSelectLevel.PassNewLevel)
		{
			// Half the reference height minus the level's y, clamped to at most 0. With a
			// reference height of 1920 and a level at y 2500, this gives 960 - 2500 = -1540; a
			// level at y 400 gives 560, which is clamped to 0.
			float height = MultiScreenScript.instance.referenceResolution.y / 2.0f - playerAvatarLevelPosition.y;
			if (height > 0)
			{
				height = 0;
			}
			scrollContent.anchoredPosition = new Vector2(0, height);
		}
		else
		{
			scrollContent.anchoredPosition = mScrollContentPosition.Value;
		}

		selfAvatarRectTransform.anchoredPosition = mLevelsPosition[curLevel] + kAvatarOffset;
		// Moved last among its siblings so it draws above the friend avatars there.
		selfAvatarRectTransform.SetAsLastSibling();
		RawImage rawImage = selfAvatarRectTransform.Find("AvatarImage").GetComponent<RawImage>();
		string id = SDKMgr.Instance.faceBook.mUser.MUserID;
		// A logged-in user gets their Facebook avatar, or none until OnAvatarNotifictation
		// supplies it; with no user id, miceTexture is shown.
		if (id != null && id != string.Empty)
		{
			rawImage.texture = SDKMgr.Instance.faceBook.avatars.ContainsKey(id) ? SDKMgr.Instance.faceBook.avatars[id] : null;
		}
		else
		{
			rawImage.texture = miceTexture;
		}

		currentLevelEffect.anchoredPosition = mLevelsPosition[curLevel];
	}

	private void PlayPassLevelAnimation()
	{
		// Blocks touches on this canvas until DelayShowStartAndEnableTouch re-enables it at the
		// end of the chain.
		mGraphicRaycaster.enabled = false;
		int maxPassedLevel = DBHandler.instance.GetMaxPassedLevel();
		// SetSelfAvatarAndMapPos placed the avatar on the new level, so this moves it back to the
		// previous one (index maxPassedLevel - 1) for the walk.
		selfAvatarRectTransform.anchoredPosition = mLevelsPosition[maxPassedLevel - 1] + kAvatarOffset;
		currentLevelEffect.anchoredPosition = mLevelsPosition[maxPassedLevel - 1];


		int score = DBHandler.instance.GetScore(RamData.level);
		int passstar = LevelDropParamLoader.getInstance().getStarByScore(RamData.level, score);
		PlayButtonStarAnimation(passstar);
	}

	/// <summary>
	/// Pops in one new star per call and recurses from the tween's completion, so stars appear one
	/// after another. Stars below lastBestStarCount are simply shown, and the first inactive star
	/// beyond them is scaled from 0 to 1 over 0.4 s. With an old best of 1 and star 3, call one
	/// pops star 2, call two pops star 3, and call three finds none left and moves on.
	/// </summary>
	private void PlayButtonStarAnimation(int star)
	{
		Transform t = levelsContainer.GetChild(RamData.level - 1);
		Transform tContainer = t.Find("StarsContainer");
		tContainer.gameObject.SetActive(true);
        for (int i = 0; i < star; ++i)
        {
			RectTransform rt = tContainer.GetChild(i).GetComponent<RectTransform>();
            if (i < RamData.lastBestStarCount)
            {
				rt.gameObject.SetActive(true);
            }
			else if (!rt.gameObject.activeInHierarchy)
			{
				rt.gameObject.SetActive(true);

				rt.localScale = new Vector3(0, 0, 0);
				LeanTween.scale(rt, new Vector3(1, 1, 1), 0.4f).setOnComplete( () =>
				{
					// The method returns right after starting the tween, so i still holds this
					// star's index and i+1 is its 1-based number.
					AudioManager.instance.PlaySelectMapStar(i+1);
					PlayButtonStarAnimation(star);
				}
				);

				return;
			}
        }

		// Only the pass-level flow continues to the avatar walk; MoreStars stops here.
		if (RamData.enterSelectLevel == EnterSelectLevel.PassNewLevel)
		{
			PlayMoveAvatarAnimation();
		}
	}

	private void PlayMoveAvatarAnimation()
	{
		int maxPassedLevel = DBHandler.instance.GetMaxPassedLevel();
		// The step is the gap between the new and the previous level positions, added to the
		// avatar's current position.
		Vector2 dis = mLevelsPosition[maxPassedLevel] - mLevelsPosition[maxPassedLevel - 1];
		Vector3 nextPos = selfAvatarRectTransform.anchoredPosition3D + new Vector3(dis.x, dis.y, 0);
		LeanTween.move(selfAvatarRectTransform, nextPos, 0.6f).setDelay(0.1f).setOnComplete( () =>
		{
			// When the avatar arrives, the new level's button is restored to the normal material
			// and enabled, which undoes Start's grey state.
			Transform levelTransform = levelsContainer.GetChild(maxPassedLevel);
			Image levelImage = levelTransform.GetComponent<Image>();
			levelImage.material = mNormalMaterial;
			Button levelButton = levelTransform.GetComponent<Button>();
			levelButton.enabled = true;
			currentLevelEffect.anchoredPosition = mLevelsPosition[maxPassedLevel];
			newLevelParticle.gameObject.SetActive(true);
			newLevelParticle.Play();
			AudioManager.instance.PlayLevelUnlock();

			// Opens the start panel for the newly unlocked level (1-based maxPassedLevel + 1)
			// after 0.75 s and re-enables input.
			StartCoroutine(DelayShowStartAndEnableTouch(0.75f, maxPassedLevel + 1));
		}
		);
	}

	/// <summary>
	/// Creates one avatar for each friend with at least one score, placed on mLevelsPosition[score
	/// count]. Five scores give index 5, which is level 6's button; counts past the map's end are
	/// clamped to the last position.
	/// </summary>
	private void SetFriendsAvatar()
	{
		if (!SDKMgr.Instance.faceBook.IsLogin())
		{
			return;
		}
		mFriendAvatarDict.Clear();

		Dictionary<string, List<int>> friendScores = SynDataHandler.instance.friendScores;
		foreach (var pair in friendScores)
		{
			string friendID = pair.Key;
			List<int> score = pair.Value;
            if(score.Count> 0)
            {
				RectTransform rt = Instantiate(avatarPrefab).GetComponent<RectTransform>();
				rt.SetParent(avatarsContainer, false);

				int index = score.Count;
				if (index >= mLevelsPosition.Count)
				{
					index = mLevelsPosition.Count - 1;
				}
				Vector2 pos = mLevelsPosition[index] ;

				// Friend avatars sit 4 units left and 5 units higher than the player's offset.
				rt.anchoredPosition = new Vector2(pos.x - 4, pos.y + kAvatarOffset.y + 5);

				mFriendAvatarDict[friendID] = rt;

				// Textures are set only for ids in the friends list; a missing avatar leaves null
				// until OnAvatarNotifictation.
				if (SDKMgr.Instance.faceBook.friends.ContainsKey(friendID))
				{
					RawImage rawImage = rt.Find("AvatarImage").GetComponent<RawImage>();
					rawImage.texture = SDKMgr.Instance.faceBook.avatars.ContainsKey(friendID) ?  SDKMgr.Instance.faceBook.avatars[friendID] : null;
				}
			}
			
		}
	}

    #endregion

    #region Message from Facebook

	public void OnFBLoginNotifictation()
	{
	}

	public void OnFBLogoutNotifictation()
	{
		// On logout, the player's texture is cleared and all friend avatars are destroyed and
		// forgotten.
		RawImage rawImage = selfAvatarRectTransform.Find("AvatarImage").GetComponent<RawImage>();
		rawImage.texture = null;
		foreach (var pair in mFriendAvatarDict)
		{
			Destroy(pair.Value.gameObject);
		}
		mFriendAvatarDict.Clear();

	}

	public void OnAvatarNotifictation(NotificationCenter.Notification notification)
	{
		// The id of the user whose avatar texture became available; it updates the player's avatar
		// or the matching friend avatar.
		string id = (string)notification.data["id"]; 
		if (id == SDKMgr.Instance.faceBook.mUser.MUserID)
		{
			RawImage rawImage = selfAvatarRectTransform.Find("AvatarImage").GetComponent<RawImage>();
			rawImage.texture = SDKMgr.Instance.faceBook.avatars.ContainsKey(id) ?  SDKMgr.Instance.faceBook.avatars[id] : null;
		}
		else if (mFriendAvatarDict.ContainsKey(id))
		{
			RectTransform rt = mFriendAvatarDict[id];
			RawImage rawImage = rt.Find("AvatarImage").GetComponent<RawImage>();
			rawImage.texture = SDKMgr.Instance.faceBook.avatars.ContainsKey(id) ?  SDKMgr.Instance.faceBook.avatars[id] : null;
		}
	}

	public void OnPurchaseDoneNotifycation()
	{
		mGemCountText.text = DBHandler.instance.GetGemCount() + "";
	}

	public void OnMessageNotifictation()
	{
		mMessageCountText.transform.parent.gameObject.SetActive(SDKMgr.Instance.faceBook.message.Count != 0);
		mMessageCountText.text = SDKMgr.Instance.faceBook.message.Count + "";
	}

	public void OnSynScoreSuccessNotifictation()
	{
		// Reloads this scene with no entry flow, and the offset saved in OnDestroy is restored
		// because the entry is no longer PassNewLevel.
		RamData.enterSelectLevel = EnterSelectLevel.None;
		Application.LoadLevel("SelectLevelScene");
		Debug.Log("Application.LoadLevel(SelectLevelScene);");
	}
	
    public void OnWatchVideoDoneNotifycation()
    {
    }

	#region 影响界面 
	public void OnVideoLoadEventNotifycation()
	{
	}
    public void OnFeedbackRewardNotifycation()
    {
    }
	#endregion

	public void OnRatedNotifycation()
	{
	}

	#endregion

	#region OnClick

	private void OnLevelClicked(Button sender)
	{
		Debug.LogError("------------>1");
		AudioManager.instance.PlayButtonSound();
		Debug.LogError("------------>2");
        
		// The clicked button's index in this array is taken as level i + 1.
		Button[] btns = levelsContainer.GetComponentsInChildren<Button>();
		Debug.LogError("------------>3");
		for (int i = 0; i < btns.Length; ++i)
		{
			Debug.LogError("------------>4");
			if (sender == btns[i])
			{
				Debug.LogError("------------>5");
				int life = DBHandler.instance.GetLifeInfo().lifeCount;
				Debug.LogError("------------>6");
                // With zero lives and no unlimited life, the refill panel opens instead of the
                // start panel.
                if (life == 0 && !DBHandler.instance.CheckUnlimitedLife())
                {
					RefillHeartScript.CreateAndShow(transform);
                    return;
                }

				Debug.LogError("------------>7");
				List<TargetInfo> targetInfos = LevelTargetInfoLoader.getInstance().getLevelTargetParams(i + 1);
				Debug.LogError("------------>8");
				StartPanelScript.CreateAndShow(transform, targetInfos, i + 1);
				Debug.LogError("------------>9");

				break;
			}
		}
	}

	/// <summary>
	/// Final step of the pass-level chain: after the delay it opens the start panel for level and
	/// restores the input that PlayPassLevelAnimation disabled.
	/// </summary>
	IEnumerator DelayShowStartAndEnableTouch(float time, int level)
	{
		yield return new WaitForSeconds(time);

		List<TargetInfo> targetInfos = LevelTargetInfoLoader.getInstance().getLevelTargetParams(level);
		StartPanelScript.CreateAndShow(transform, targetInfos, level);
		mGraphicRaycaster.enabled = true;
	}

	public void OnSettingClicked()
	{
		// Toggles the animator flag that Update also writes when a press lands outside the panel.
		bool isShow = mSettingAnimator.GetBool(mIsShowHash);
		mSettingAnimator.SetBool(mIsShowHash, !isShow);
		AudioManager.instance.PlayButtonSound();
	}

	public void OnSoundClicked()
	{
		// Flips the stored setting, then syncs the button icon and the mute state to it.
		DBHandler.instance.soundOn = !DBHandler.instance.soundOn;
		mSoundButton.image.overrideSprite = DBHandler.instance.soundOn ? null : soundOffSprite;
		AudioManager.instance.SetSoundMute(!DBHandler.instance.soundOn);
		AudioManager.instance.PlayButtonSound();
	}

	public void OnMusicClicked()
	{
		// Same pattern as OnSoundClicked, applied to music.
		DBHandler.instance.musicOn = !DBHandler.instance.musicOn;
		mMusicButton.image.overrideSprite = DBHandler.instance.musicOn ? null : musicOffSprite;
		AudioManager.instance.SetMusicMute(!DBHandler.instance.musicOn);
		AudioManager.instance.PlayButtonSound();
	}

	public void OnAddGemClicked()
	{
		ShopScript.CreateAndShow(transform);
		AudioManager.instance.PlayButtonSound();
	}

	public void OnAddHeartClicked()
	{
	}

	public void OnRefillHeartClicked()
	{
		// 刷新生命按钮
		RefillHeartScript.CreateAndShow(transform);
		AudioManager.instance.PlayButtonSound();
	}

	public void OnMessageClicked()
	{
		SendMessagesScript.CreateAndShow(transform);
		AudioManager.instance.PlayButtonSound();
	}

	public void OnInfoClicked()
	{
		// Closes the settings panel before the info panel opens.
		mSettingAnimator.SetBool(mIsShowHash, false);
		InfoScript.CreateAndShow(transform);
		AudioManager.instance.PlayButtonSound();
	}

	public void OnVideoClicked()
	{
		Debug.Log("OnVideoClicked");
	}

	public void OnFeedbackClicked()
	{
	}

    public void OnClimbClicked()
    {
		// 将地图关卡设置为无效
        RamData.enterSelectLevel = EnterSelectLevel.None;
        // Clearing the entry flow means that if this scene loads again, Start takes none of the
        // pass, star or retry branches.
        ClimbInfoScript.CreateAndShow(transform);
    }

	#endregion
	public void ClearData()
	{
		// Deletes every PlayerPrefs key, not only the map's data.
		PlayerPrefs.DeleteAll();
	}
}
