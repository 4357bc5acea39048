/*
 * Shows the first-stage tutorial panel from a fixed prefab, stepping through a level's guide with
 * a Next/Start button and switching on a named effect child under guideEffects. CreateAndShow
 * instantiates the panel, sets whether it is a forced-operation guide and calls InitAndShow, which
 * may show a water object on levels 4 and 10, disables Setting and starts at step 1. On each
 * click, OnStartClicked either advances the step or, at the last step, destroys the panel and
 * clears the tile map's guide flag. InitGuidInfo takes both the hint text and the effect name from
 * getGuidEffectObjName, and Update refreshes them every 7.2 seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using SODA;

public class GuidInfoPanelScript : MonoBehaviour {

    private Animator mAnimator;
    private int mIsShowHash = Animator.StringToHash("isShow");
    public Text m_strGuidInfoText;
    public Text m_strGuidButtonText;
    /// <summary>
    /// Current step, counted from 1. InitAndShow starts it at 1, and OnStartClicked advances it up
    /// to the level's guide count.
    /// </summary>
    private int m_nGuidIndex;
    private Vector3 m_vector3ElemPos0 = new Vector3();

    /// <summary>
    /// The effect child shown for the current step. From step 2 on, InitGuidInfo hides it before
    /// looking up and showing the next one.
    /// </summary>
    public GameObject m_curEffectGameObj;

    //这个只有在自己玩游戏，那种没有引导的情况下，会ALM!!
    public bool m_bOperateGuidFlag;

    /// <summary>
    /// The last effect name chosen for a level. The forced-operation branch returns without
    /// updating it.
    /// </summary>
    public string m_strGuidEffectName = string.Empty;

    //第2个本能操作Level，特有的
    public GameObject m_goSoda1;

    /// <summary>
    /// Seconds until Update next calls InitGuidInfo. Each time it expires it is reset to 7.2.
    /// </summary>
    public float m_fCountDown = 7.2f;


    //动态显示
    void Update()
    {
        m_fCountDown -= Time.deltaTime;
        if (m_fCountDown < 0.0f)
        {
            m_fCountDown = 7.2f;
            InitGuidInfo();
        }
    }


    /// <summary>
    /// Returns the effect child's name and, as a side effect, writes the matching hint to the
    /// panel. The forced-operation flag overrides the level with a fixed tap hint. The choice
    /// depends only on the level, not the step, and a level not listed yields an empty name and
    /// text.
    /// </summary>
    public string getGuidEffectObjName(int nLevelID)
    {
        string strGuidInfo = string.Empty;
        string strEffectName = string.Empty;

        //currently hardCode....
        if (m_bOperateGuidFlag)
        {
            strEffectName = "guide_tap";
            strGuidInfo = "Tap on 2 or more matched gummies to smash them!";

            m_strGuidInfoText.text = strGuidInfo;
            return strEffectName;
        }
        switch (nLevelID)
        {
            case 1:
                strEffectName = "guide_rabbit";
                strGuidInfo = "The rabbits are hidden below the ice cubes, can you find them?";
                break;

            case 4:
                strEffectName = "guide_bottle";
                strGuidInfo = "Pop bottles to raise the juice level!";
                break;

            case 7:
                strEffectName = "guide_jam";
                strGuidInfo = "Match over the jam to spread it!";
                break;

            case 10:
                strEffectName = "guide_bear";
                strGuidInfo = "Match the cookies above the bear!";
                break;

            case 6:
                strEffectName = "guide_booster1";
                strGuidInfo = "Lollipop can help you smash any cookie or item!";

                break;
            case 12:
                strEffectName = "guide_booster2";
                strGuidInfo = "Striped Lollipop can help you smash any cookie and get a bonus cross blast!";
                break;

            case 15:
                strEffectName = "guide_booster3";
                strGuidInfo = "Smash all the same cookies!";
                break;

            default:
                break;
        }

        m_strGuidInfoText.text = strGuidInfo;
        m_strGuidEffectName = strEffectName;

        return strEffectName;
    }

    public static void CreateAndShow(Transform parent)
    {
        // The default overload opens a normal level guide, not a forced-operation one.
        CreateAndShow(parent, false);
    }

    public static void CreateAndShow(Transform parent, bool bOperateGuidFlag)
    {
        // The prefab path is fixed, unlike the per-level path of the second-stage panel.
        GameObject gInfoPanelObj = GameObject.Instantiate<GameObject>(Resources.Load<GameObject>("prefabs/Panel/GuidInfoPanel"));
        gInfoPanelObj.transform.SetParent(parent, false);

        GuidInfoPanelScript gInfo = gInfoPanelObj.GetComponent<GuidInfoPanelScript>();

        //强制引导的操作，也用这个面板来引导!
        gInfo.m_bOperateGuidFlag = bOperateGuidFlag;
        gInfo.InitAndShow();
    }

    private void InitAndShow()
    {
        //第2个Level,加一个waterSoda
        if (m_goSoda1 != null)
        {
            int nLevelId = RamData.level;
            bool bSpecialLevel = false;
            // Only levels 4 and 10 show the water object, each with the same effect name that
            // getGuidEffectObjName picks for that level.
            if (nLevelId == 4 || nLevelId == 10)
            {
                bSpecialLevel = true;
            }

            // Setup is skipped when the object is already active, so a water object that is still
            // shown keeps its earlier effect parameter.
            bool bGoSodaShow = m_goSoda1.activeSelf;
            
            //还没显示出来呢
            if (bGoSodaShow == false && bSpecialLevel)
            {
                m_goSoda1.SetActive(true);

                string strEffectName = string.Empty;
                if (nLevelId == 4)
                {
                    strEffectName = "guide_bottle";
                }
                else if (nLevelId == 10)
                {
                    strEffectName = "guide_bear";
                }

                Water2DScript gSoda = m_goSoda1.GetComponent<Water2DScript>();
                gSoda.setGuidEffectParam(strEffectName);
            }

        }

        //Setting按钮不可用
        LevelDataMapUtil.instance.m_GameSceneUI.setSettingButtonEnable(false);
        
        // The step is set to 1 after the water setup, so the first InitGuidInfo call draws step 1.
        m_nGuidIndex = 1;
        InitGuidInfo();
    }
    
    
    //提升Soda的高度，防止被Panel遮建了!
    public void riseGuideWater()
    {
        bool bGoSodaShow = m_goSoda1.activeSelf;
        if (bGoSodaShow == false)
        {
            m_goSoda1.SetActive(true);
        }
        Water2DScript gSoda = m_goSoda1.GetComponent<Water2DScript>();
        gSoda.setGuideWaterTop(95.0f);
    }

    public void resetGuideWater()
    {
        m_goSoda1.SetActive(false);

        Water2DScript gSoda = m_goSoda1.GetComponent<Water2DScript>();
        gSoda.resetGuideWaterTop();
    }


    private void HideAndDestroy()
    {
        //Setting按钮可用
        LevelDataMapUtil.instance.m_GameSceneUI.setSettingButtonEnable(true);

        GameObject.Destroy(this.gameObject);
    }

    /// <summary>
    /// Compares the step with Util's guide count, which is forced to 1 for forced-operation guides.
    /// For example, with a count of 3, clicks at steps 1 and 2 advance the step, and the click at
    /// step 3 closes the panel and clears m_bGuidTime.
    /// </summary>
    public void OnStartClicked()
    {
        AudioManager.instance.PlayButtonSound();

        int nLevelId = RamData.level;
        int nGuidCount = Util.getGuidCount(nLevelId);
        if (m_bOperateGuidFlag)
        {
            nGuidCount = 1;
        }

        if (m_nGuidIndex >= nGuidCount )
        {
            //这里就退出啦！
            HideAndDestroy();
            TileMap curTileMap = LevelDataMapUtil.instance.m_curTileMap;
            
            if (curTileMap == null)
            {
                CookieLog.Log("-------OnStartClicked------error!!");
                return;
            }
            curTileMap.m_bGuidTime = false;
        }
        else
        {
            m_nGuidIndex += 1;
            InitGuidInfo();
        }
    }

    /// <summary>
    /// For a forced-operation guide this also sets m_bGuidTime, so the flag is set again on every
    /// refresh, including those from Update. The button reads Next before the last step and Start
    /// on it, or Continue for forced guides.
    /// </summary>
    private void InitGuidInfo()
    {
        int nLevelId = RamData.level;

        int nGuidCount = Util.getGuidCount(nLevelId);
        if (m_bOperateGuidFlag)
        {
            nGuidCount = 1;

            TileMap curTileMap = LevelDataMapUtil.instance.m_curTileMap;
            curTileMap.m_bGuidTime = true;
        }
        if (m_nGuidIndex < nGuidCount)
        {
            m_strGuidButtonText.text = "Next";
        }
        else
        {
            m_strGuidButtonText.text = "Start";
            if (m_bOperateGuidFlag)
            {
                m_strGuidButtonText.text = "Continue";
            }
        }
        if (m_nGuidIndex > 1 && m_curEffectGameObj != null)
        {
            m_curEffectGameObj.SetActive(false);
        }

        string strGuidEffect = getGuidEffectObjName(nLevelId);
        strGuidEffect = "guideEffects/" + strGuidEffect;

        // Finds the effect by a path relative to this panel; for example, level 4 gives
        // guideEffects/guide_bottle.
        m_curEffectGameObj = transform.Find(strGuidEffect).gameObject;
        m_curEffectGameObj.SetActive(true);
    }

    /// <summary>
    /// Only logs the given name.
    /// </summary>
    public void playEffect(string strEffectName)
    {
        CookieLog.Log(strEffectName);
    }
}	
