/*
 * Runs the in-game HUD: move count, star progress bar, collection targets with a circular progress
 * and divider marks, booster buttons, the setting menu with sound and music toggles, and the
 * loading overlay. Awake caches the UI through GameObject.Find and fills it from level data.
 * initTargetInfo and InitTargetDividePosition must run before SetCollectedCount, which reads the
 * target dictionary, total count and divide list they set. The booster selection lives in
 * mCurrentGameItemKey: OnGameItemClicked sets it, useGameItem consumes it and CancelUseGameItem
 * clears it. Update closes the menu or cancels the booster on taps outside them.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

public class GameSceneUIScript : MonoBehaviour 
{
	public Image backImage;
	public Image useItemGrayImage;

	public GameObject targetPreview;
	public GameObject gameTargetPrefab;
	public GameObject targetContainer;
	public GameObject gameItemContainer;
	public GameObject musicBtnGameObject;
    public GameObject soundBtnGameObject;
    public Sprite soundOffSprite;
    public Sprite musicOffSprite;

	public GameObject loadingUI;
	public Image tipImage;
	/// <summary>
	/// Indexed by Util.getLevelTipIndex in Awake.
	/// </summary>
	public Sprite[] m_tipSprites = new Sprite[4];

	Text mMoveCountText;
	GameObject mStarsContainer;
	Image mProgress;
	Text mLevelTitle;
	Button mMusicButton;
	Button mSoundButton;
	Image mTargetProgress;
	GameObject mDivideContainer;

	Button mSettingButton;
	GameObject mSettingContainer;
	Animator mSettingAnimator;

	/// <summary>
	/// Key of the selected booster; null when none is selected.
	/// </summary>
	string mCurrentGameItemKey;
	/// <summary>
	/// Total used for the divide and progress math; initTargetInfo leaves the last target's count
	/// here, and SetCollectedCount overwrites it.
	/// </summary>
	int mTargetTotalCount;
	/// <summary>
	/// Collected counts at which divider marks light up; the last entry has no mark.
	/// </summary>
	List<int> mTargetDivideCountList;
	/// <summary>
	/// First divider mark not yet lit; it only moves forward.
	/// </summary>
	int mCheckDivideIndex;

	/// <summary>
	/// Star thresholds as fractions of the progress bar, compared against its fillAmount.
	/// </summary>
	float[] mStarsPercent = new float[3];
	int mIsShowHash = Animator.StringToHash("isShow");
	int mDoneHash = Animator.StringToHash("Done");
	Dictionary<string, RectTransform> mTargetDict = new Dictionary<string, RectTransform>();
	List<TargetInfo> m_listTargetInfos = new List<TargetInfo>();

	public bool m_bNoOperateFlag = true;


	/// <summary>
	/// Fraction of the circle left as a gap at each end, so the usable span is 1 - 2 * 0.01 = 0.98.
	/// </summary>
	private static float CIRCLE_PROGRESS_GAP = 0.01f;

	public void setSettingButtonEnable(bool bEnable)
	{
		mSettingButton.gameObject.SetActive (bEnable);
	}

	/// <summary>
	/// Button i is treated as booster i + 1; locked boosters are hidden.
	/// </summary>
	public void checkBoosterItemEnable()
	{
		Button[] gameItemButtons = gameItemContainer.GetComponentsInChildren<Button>();

		for(int i=0;i<gameItemButtons.Length;i++)
		{
			bool bUnlocked = Util.isBoosterUnlocked(i+1);
			if(!bUnlocked)
			{
				gameItemButtons[i].gameObject.SetActive(false);
			}
		}
	}

	void Awake()
	{
		loadingUI.SetActive(true);

		int curLevel = RamData.level;
		//解析当前关卡的信息
		targetPreview.SetActive(true);

		mSettingButton = GameObject.Find("Button_setting").GetComponent<Button>();
		mSettingContainer = GameObject.Find("SettingContainer");
		mSettingAnimator = mSettingContainer.GetComponent<Animator>();
		mSettingAnimator.enabled = true;
		mMoveCountText = GameObject.Find("MoveCount").GetComponent<Text>();
		mStarsContainer = GameObject.Find("StarsContainer");
		mProgress = GameObject.Find("Progress").GetComponent<Image>();
		mDivideContainer = GameObject.Find("DivideContainer");
		mLevelTitle = GameObject.Find("LevelTitle").GetComponent<Text>();
		mTargetProgress = GameObject.Find("TargetProgress").GetComponent<Image>();
		mTargetProgress = GameObject.Find("TargetProgress").GetComponent<Image>();
		mMusicButton = musicBtnGameObject.GetComponent<Button>();
		mSoundButton = soundBtnGameObject.GetComponent<Button>();

		mMusicButton.image.overrideSprite = DBHandler.instance.musicOn ? null : musicOffSprite;
		mSoundButton.image.overrideSprite = DBHandler.instance.soundOn ? null : soundOffSprite;

		//星星的三个位置
		float star1Percent = LevelDropParamLoader.getInstance().getCurLevelStarsPercent(curLevel, 1);
		float star2Percent = LevelDropParamLoader.getInstance().getCurLevelStarsPercent(curLevel, 2);
		float star3Percent = LevelDropParamLoader.getInstance().getCurLevelStarsPercent(curLevel, 3);
		InitStarPosition(0, star1Percent);
		InitStarPosition(1, star2Percent);
		InitStarPosition(2, star3Percent);
		SetProgress(0);

		// title 显示的是关卡数量
		int titleLevel = RamData.level;
		if (RamData.m_bClimbFlag)
		{
			// In climb mode the title counts up as levels run out: 5 left shows Level 1, 1 left
			// shows Level 5.
			titleLevel = 5 - DBHandler.instance.nClimbLevelLeft + 1;	
		}

		mLevelTitle.text = string.Format("Level {0}", titleLevel);

		// Child i of gameItemContainer matches GAMEITEM_KEY[i]. "+" is shown at zero count, and
		// clicking in that state opens the purchase panel.
		for (int i = 0; i < Config.GAMEITEM_KEY.Length; ++i)
		{
			Button itemButton = gameItemContainer.transform.GetChild(i).GetComponent<Button>();
			// itemButton is declared inside the loop, so each lambda captures its own button.
			itemButton.onClick.AddListener( () => {OnGameItemClicked(itemButton); });
			Text countText = gameItemContainer.transform.GetChild(i).Find("CountText").GetComponent<Text>();
			int count = DBHandler.instance.GetGameItemCount(Config.GAMEITEM_KEY[i]);
			if (count > 0)
			{
				countText.text = count.ToString();
			}
			else
			{
				countText.text = "+";
			}
		}

		NotificationCenter.defaultCenter.AddObserver(this, "OnGameItemChangedNotification");

		//设置背景和小提示
		string backImageStr = Util.getInGameBackImage(RamData.level);
		backImage.sprite = Resources.Load<Sprite>(backImageStr);
		int tipIndex = Util.getLevelTipIndex();
		tipImage.sprite = m_tipSprites[tipIndex];

		// 根据booster是否解锁显示booster
		checkBoosterItemEnable();

		mCheckDivideIndex = 0;

		setSettingButtonEnable(false);

		// Levels of this kind hide the divider marks and the progress background.
		bool bCocLevel = LevelTargetInfoLoader.getInstance().isCocLevel(curLevel);
		if(bCocLevel)
		{
			// coc 关卡
			cocLevelHideInfo();
		}
	}

	private void cocLevelHideInfo()
	{
		GameObject ob = GameObject.Find ("DivideContainer");
		if(ob != null)
		{
			ob.SetActive(false);
		}

		ob = GameObject.Find ("backgroundprogress");
		if(ob != null)
		{
			ob.SetActive(false);
		}
	}
	
	/// <summary>
	/// The loading overlay stays up for Config.LOADINGTIME seconds after the scene loads.
	/// </summary>
	public void OnLevelWasLoaded(int level)
	{
		StartCoroutine(DelayDispearLoadingUI());
	}
	
	IEnumerator DelayDispearLoadingUI()
	{
		yield return new WaitForSeconds(Config.LOADINGTIME);
		loadingUI.SetActive(false);
	}


    //关卡开始时，显示关卡目标的方法
	public void initTargetInfo(ref List<TargetInfo> targetInfoList)
	{
		// Kept for ShowTargetPreview.
		m_listTargetInfos = targetInfoList;

		int targetOffset = 70;

		for (int i = 0; i < targetInfoList.Count; ++i)
		{
			RectTransform targetTransform = GameObject.Instantiate(gameTargetPrefab).GetComponent<RectTransform>();
			targetTransform.SetParent(targetContainer.transform, false);
			// Centres the row: x = (1 - n) * 0.5 * 70 + i * 70, so 3 targets sit at -70, 0 and 70.
			targetTransform.anchoredPosition = new Vector2((1 - targetInfoList.Count) * 0.5f * targetOffset + i * targetOffset, 5.0f);

			Image targetImage = targetTransform.GetComponent<Image>();
			Text targetText = targetTransform.Find("TargetCount").GetComponent<Text>();

			mTargetTotalCount = targetInfoList[i].targetCount;
			targetText.text = targetInfoList[i].targetCount.ToString();

			targetImage.sprite = Resources.Load<Sprite>(targetInfoList[i].targetImagePath);

			// Keyed by target key; a repeated key keeps the last transform.
			mTargetDict[targetInfoList[i].key] = targetTransform;
		}
	}

	//显示目标达成的进度
	public void InitTargetDividePosition(List<int> list)
	{
		mTargetDivideCountList = list;
		// Only the first Count - 1 entries get a mark. For a count of 10 out of a total of 20,
		// percent is 0.5 and the angle is -(3.6 + 0.98 * 360 * 0.5) = -180 degrees.
		for (int i = 0; i < list.Count - 1; ++i)
		{
			float percent = list[i] * 1.0f / mTargetTotalCount;
			RectTransform divideTransform = mDivideContainer.transform.GetChild(i).GetComponent<RectTransform>();
			divideTransform.gameObject.SetActive(true);
			divideTransform.rotation = Quaternion.Euler(0, 0, -CIRCLE_PROGRESS_GAP * 360 - 
				(1 - CIRCLE_PROGRESS_GAP * 2) * 360 * percent); 
		}
	}

	/// <summary>
	/// Handles taps only while the setting menu is showing or a booster is selected; Escape pops
	/// the top panel.
	/// </summary>
	void Update()
	{
		// 非按钮区域的点击收回背包（background）
		if (Input.GetMouseButton(0))
		{
			if (mSettingAnimator.GetCurrentAnimatorStateInfo(0).IsName("ShowInGameSetting") || mCurrentGameItemKey != null)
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

				bool tapSetting = true;
				bool tapItem = true;
				foreach (RaycastResult r in results)
				{
					// A hit on a child of the setting container, or on the setting button, keeps
					// the menu open.
					if (r.gameObject.transform.parent.gameObject == mSettingContainer || r.gameObject == mSettingButton.gameObject)
					{
						tapSetting = false;
					}

					// A hit on a booster button keeps the current selection.
					if (r.gameObject.transform.parent.gameObject == gameItemContainer)
					{
						tapItem = false;
					}
				}

				if (tapSetting)
				{
					mSettingAnimator.SetBool(mIsShowHash, false);
				}

				if (tapItem)
				{
					Vector3 screenPos = Input.mousePosition;
					Vector3 worldPos = Camera.main.ScreenToWorldPoint(screenPos);

					// A tap outside both the booster buttons and the tile map cancels the
					// selection; taps on the board keep it.
					if (!SODA.SodaUtil.IsInTileMap(worldPos))
					{
						CancelUseGameItem();
					}
				}
			}
		}

		// 和安卓的返回键相同
		if(Input.GetKeyDown(KeyCode.Escape) && PopPanel.popPanels.Count>0)
		{
			// Only the topmost panel of the stack is sent Back.
			PopPanel topPanel = PopPanel.popPanels.Peek();
			topPanel.Back();
		}
	}
		
	public void useGameItem()
	{
		// Decrements the stored count. The notification also reaches this script, so the count
		// labels refresh before the selection is cleared.
		DBHandler.instance.useGameItem(mCurrentGameItemKey);
		NotificationCenter.defaultCenter.PostNotification(this, "OnGameItemChangedNotification");
		CancelUseGameItem();
	}

	void OnDestroy()
	{
		Debug.Log("OnDestroy() ");
		NotificationCenter.defaultCenter.RemoveObserver(this);
	}

	//星星进度条
	void InitStarPosition(int index, float percent)
	{
		RectTransform starTransform = mStarsContainer.transform.GetChild(index).GetComponent<RectTransform>();
		mStarsPercent[index] = percent;

	}

	//星星进度条
	public void SetProgress(float percent)
	{
		// Only the upper bound is clamped.
		if (percent > 1.0f)
		{
			percent = 1.0f;
		}

		for (int i = 0; i < mStarsPercent.Length; ++i)
		{
			// star achieved
			if (mStarsPercent[i] > mProgress.fillAmount && mStarsPercent[i] <= percent)
			{
				Transform starTransform = mStarsContainer.transform.GetChild(i);
				Animator starAnimator = starTransform.GetComponent<Animator>();
				starAnimator.SetBool(mIsShowHash, true);
				AudioManager.instance.PlayInGameStar(i + 1);
			}
		}

		mProgress.fillAmount = percent;
	}

	//当前步数
	public int moveCount
	{
		// Write-only; it just sets the label.
		set
		{
			mMoveCountText.text = value.ToString();
		}
	}

	//获取当前步数位置
	public Vector3 getMoveCountPosition()
	{
		return mMoveCountText.gameObject.transform.position;
	}

	//设置收集目标数量
	public void SetCollectedCount(string targetKey, int collectedCount, int nTargetTotalCount)
	{
		bool containKey = mTargetDict.ContainsKey(targetKey);
		// Unknown target keys are ignored here, unlike getTargetGO and GetTargetUIWorldPos.
		if (!containKey)
		{
			return;
		}
		mTargetTotalCount = nTargetTotalCount;
		RectTransform targetTransform = mTargetDict[targetKey];

		// The done animation plays once the remaining count reaches zero; until then the label
		// shows what remains.
		if (mTargetTotalCount - collectedCount <= 0)
		{
			Animator targetAnimator = targetTransform.GetComponent<Animator>();
			targetAnimator.SetBool(mDoneHash, true);
		}
		else
		{
			Text targetText = targetTransform.Find("TargetCount").GetComponent<Text>();
			targetText.text = (mTargetTotalCount - collectedCount).ToString();
		}

		// Maps the collected fraction into the 0.98 span after the start gap, e.g. 5 of 20 gives
		// 0.98 * 0.25 + 0.01 = 0.255.
		mTargetProgress.fillAmount = (1 - CIRCLE_PROGRESS_GAP * 2) * (collectedCount * 1.0f/ mTargetTotalCount) + CIRCLE_PROGRESS_GAP; 
		// Lights marks in order and stops at the first unmet count, e.g. counts {5,10,20} with 12
		// collected light marks 0 and 1 and set the index to 2.
		for (int i = mCheckDivideIndex; i < mTargetDivideCountList.Count - 1; ++i)
		{
			int count = mTargetDivideCountList[i];
			if (collectedCount >= count)
			{
				mDivideContainer.transform.GetChild(i).GetChild(0).gameObject.SetActive(true);
				mCheckDivideIndex = i + 1;
			}
			else
			{
				break;
			}
		}
	}


	//返回收集目标图片的物体
	public GameObject getTargetGO(string targetKey)
	{
		// Dictionary indexer, so an unknown key throws KeyNotFoundException.
		RectTransform targetTransform = mTargetDict[targetKey];
		return targetTransform.gameObject;
	}

	//返回收集目标图片的世界坐标
	public Vector2 GetTargetUIWorldPos(string targetKey)
	{
		RectTransform targetTransform = mTargetDict[targetKey];
		return new Vector2(targetTransform.position.x, targetTransform.position.y);
	}


	//显示关卡失败界面
	public void ShowOutMove(ref List<TargetInfo> targetInfoList, bool bMiceRunAway)
	{
		OutMoveScript.CreateAndShow(transform, targetInfoList, bMiceRunAway);
	}

	//显示过关界面
	public void ShowLevelComplete(int starCount, int score)
	{
		// A life is added before the completion panel is shown.
		DBHandler.instance.addOneLife();
		LevelCompleteScript.CreateAndShow(transform , starCount, score);
	}

	//进入游戏前，显示的预览界面
	public void  ShowTargetPreview()
	{
		TargetPreviewScript targetPreviewScript = targetPreview.GetComponent<TargetPreviewScript>();
		targetPreviewScript.Show (m_listTargetInfos);
		AudioManager.instance.PlayIntroSound();
	}

	public void OnSettingClicked()
	{
		AudioManager.instance.PlayButtonSound ();
		bool currentState = mSettingAnimator.GetBool (mIsShowHash);
		mSettingAnimator.SetBool (mIsShowHash, !currentState);
	}

	public void OnQuitClicked()
	{
		AudioManager.instance.PlayButtonSound();
		mSettingAnimator.SetBool(mIsShowHash, false);
		// m_bNoOperateFlag is passed on to the quit panel.
		QuitPanelScript.CreateAndShow(transform, m_bNoOperateFlag);
	}

	public void OnSoundClicked()
	{
        DBHandler.instance.soundOn = !DBHandler.instance.soundOn;
        // A null override shows the button's normal sprite, i.e. the on state.
        mSoundButton.image.overrideSprite = DBHandler.instance.soundOn ? null : soundOffSprite;
		AudioManager.instance.SetSoundMute(!DBHandler.instance.soundOn);

		AudioManager.instance.PlayButtonSound ();
	}

    public void OnMusicClicked()
    {
        DBHandler.instance.musicOn = !DBHandler.instance.musicOn;
        mMusicButton.image.overrideSprite = DBHandler.instance.musicOn ? null : musicOffSprite;
		AudioManager.instance.SetMusicMute(!DBHandler.instance.musicOn);

		AudioManager.instance.PlayButtonSound ();
    }


	private void OnGameItemClicked(Button sender)
	{
		// The clicked button is selected, gets its particles and shows the gray overlay, but only
		// if one is owned; otherwise the purchase panel opens and nothing is selected. Particles
		// on every other button are turned off.
		Button[] gameItemButtons = gameItemContainer.GetComponentsInChildren<Button>();
		for (int i = 0; i < gameItemButtons.Length; ++i)
		{
			if (sender == gameItemButtons[i])
			{
				AudioManager.instance.PlayButtonSound();
				string gameItemKey = Config.GAMEITEM_KEY[i];
				if (DBHandler.instance.GetGameItemCount(gameItemKey) > 0)
				{
					GameObject particleObject = gameItemButtons[i].transform.Find("Particle").gameObject;
					particleObject.SetActive(true);
					mCurrentGameItemKey = gameItemKey;
					useItemGrayImage.gameObject.SetActive(true);
				}
				else
				{
					PurchaseItemScript.CreateAndShow(transform, gameItemKey);
				}
			}
			else
			{
				GameObject particleObject = gameItemButtons[i].transform.Find("Particle").gameObject;
				particleObject.SetActive(false);
			}
		}
	}

	public void CancelUseGameItem()
	{
		// The overlay is hidden even when nothing is selected.
		useItemGrayImage.gameObject.SetActive(false);
		if (mCurrentGameItemKey == null)
		{
			return;
		}

		for (int i = 0; i < Config.GAMEITEM_KEY.Length; ++i)
		{
			if (mCurrentGameItemKey == Config.GAMEITEM_KEY[i])
			{
				GameObject particleObject = gameItemContainer.transform.GetChild(i).Find("Particle").gameObject;
				particleObject.SetActive(false);
				break;
			}
		}

		mCurrentGameItemKey = null;
	}

	//游戏中道具数量发生增减时，由DBHandler发送的通知中将数据，显示到UI上
	public void OnGameItemChangedNotification()
	{
		// Same label rule as Awake: the count, or "+" at zero.
		for (int i = 0; i < Config.GAMEITEM_KEY.Length; ++i)
		{
			Button itemButton = gameItemContainer.transform.GetChild(i).GetComponent<Button>();
			Text countText = gameItemContainer.transform.GetChild(i).Find("CountText").GetComponent<Text>();

			int count = DBHandler.instance.GetGameItemCount(Config.GAMEITEM_KEY[i]);
			if (count > 0)
			{
				countText.text = count.ToString();
			}
			else
			{
				countText.text = "+";
			}
		}
	}

	public string getCurGameItemKey()
	{
		// Returns an empty string instead of null so callers can compare without a null check.
		if (mCurrentGameItemKey == null)
		{
			return string.Empty;
		}
		return mCurrentGameItemKey;
	}
}
