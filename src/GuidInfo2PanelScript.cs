/*
 * Shows a second-stage tutorial panel loaded from a prefab chosen by level and step, placing a
 * hint hand and an info box at positions from Util and filling the hint text for the current level
 * and step. CreateAndShow instantiates the prefab under a parent, stores the step and calls
 * InitAndShow, which disables the Setting button. The first panel created while no instance is
 * recorded becomes the static instance, and the current tile map is then marked as in guide-2 time
 * with its step counter advanced. CloseGuide2Panel tears down that recorded panel, OnStartClicked
 * destroys the panel it belongs to, and Update re-runs InitGuidInfo each time its 7.2-second
 * countdown expires.
 */
using UnityEngine;
using UnityEngine.UI;
using SODA;

public class GuidInfo2PanelScript : MonoBehaviour {
    
    public Text m_strGuidInfoText;
    public Text m_strGuidButtonText;


    public GameObject m_goGuideHand;
    public GameObject m_goGuideInfo;
    public GameObject m_goStartButton;

    /// <summary>
    /// Tutorial step within the level. CreateAndShow sets it before InitAndShow reads it, and it
    /// selects both the hint text and the hand and info positions.
    /// </summary>
    private int m_nGuid2Index;

    /// <summary>
    /// Seconds until the next refresh of the hint. Its first value can be set on the component, but
    /// Update always resets it to 7.2.
    /// </summary>
    public float m_fCountDown = 7.2f;


    //动态显示
    void Update()
    {
        // Counts down by frame time. Once the value drops below zero it is reset and InitGuidInfo
        // re-applies the text and button state; at 60 fps and 7.2 seconds that is about every 432
        // frames.
        m_fCountDown -= Time.deltaTime;
        if (m_fCountDown < 0.0f)
        {
            m_fCountDown = 7.2f;
            InitGuidInfo();
        }
    }


    /// <summary>
    /// The one panel that CloseGuide2Panel can destroy. Only a panel created while this is null
    /// gets recorded, and within this class only CloseGuide2Panel sets it back to null.
    /// </summary>
    private static GuidInfo2PanelScript instance = null;

    public static void CreateAndShow(Transform parent, int nGuide2Index)
    {
        int nLevelID = RamData.level;

        string strPrefabName = Util.getGuide2PanelPath(nLevelID, nGuide2Index);
        GameObject gameObj = GameObject.Instantiate<GameObject>(Resources.Load<GameObject>(strPrefabName));
        // Passing false keeps the prefab's local layout under the parent instead of preserving its
        // world position.
        gameObj.transform.SetParent(parent, false);

        GuidInfo2PanelScript gInfo2 = gameObj.GetComponent<GuidInfo2PanelScript>();
        // The step must be set before InitAndShow, because both InitGuidInfo and the position
        // lookups read it.
        gInfo2.m_nGuid2Index = nGuide2Index;
        gInfo2.InitAndShow();

        //第一次创建
        if (instance == null)
        {
            // The tile-map flag and step counter are changed only for the recorded panel. A panel
            // created while another is still recorded leaves the counter as it is, so the counter
            // advances once per recorded panel.
            instance = gInfo2;

            LevelDataMapUtil.instance.m_curTileMap.m_bGuid2Time = true;
            LevelDataMapUtil.instance.m_curTileMap.m_nCurGuid2Index++;
        }
    }

    /// <summary>
    /// Disables Setting, fills the text, then moves the hand and info objects to world positions
    /// that Util looks up by level and step. Each Vector2 becomes a position with z = 0.
    /// </summary>
    private void InitAndShow()
    {
        //Setting按钮不可用
        LevelDataMapUtil.instance.m_GameSceneUI.setSettingButtonEnable(false);

        InitGuidInfo();

        //定位操作小手和面板信息位置
        int nLevelId = RamData.level;
        Vector2 handPos = Util.getGuideHandPos(nLevelId, m_nGuid2Index);
        m_goGuideHand.transform.position = handPos;
        Vector2 InfoPos = Util.getGuideInfoPos(nLevelId,m_nGuid2Index);
        m_goGuideInfo.transform.position = InfoPos;
    }

    /// <summary>
    /// Returns at once when no panel is recorded. Otherwise it clears the guide-2 flag, re-enables
    /// Setting, destroys the recorded panel and forgets it, so the next CreateAndShow records a new
    /// one.
    /// </summary>
    public static void CloseGuide2Panel()
    {
        if (instance == null)
        {
            return;       
        }

        TileMap curTileMap = LevelDataMapUtil.instance.m_curTileMap;
        curTileMap.m_bGuid2Time = false;

        //Setting按钮可用
        LevelDataMapUtil.instance.m_GameSceneUI.setSettingButtonEnable(true);

        GameObject.Destroy(instance.gameObject);
        instance = null;
    }

    /// <summary>
    /// Re-enables Setting and destroys this panel's GameObject. The tile-map flag is handled by the
    /// caller.
    /// </summary>
    private void HideAndDestroy()
    {
        //Setting按钮可用
        LevelDataMapUtil.instance.m_GameSceneUI.setSettingButtonEnable(true);

        TileMap curTileMap = LevelDataMapUtil.instance.m_curTileMap;
        GameObject.Destroy(this.gameObject);
    }

    /// <summary>
    /// Plays the click sound, destroys the panel, then clears the guide-2 flag. Destroy takes
    /// effect at the end of the frame, so the remaining lines still run.
    /// </summary>
    public  void OnStartClicked()
    {
        AudioManager.instance.PlayButtonSound();
        
        HideAndDestroy();

        TileMap curTileMap = LevelDataMapUtil.instance.m_curTileMap;

        // When no tile map is current, it logs and stops, leaving the flag as it was.
        if (curTileMap == null)
        {
            CookieLog.Log("-------OnStartClicked------error!!");
            return;
        }
        curTileMap.m_bGuid2Time = false;
    }



    /// <summary>
    /// Rebuilds the hint for the current level and step. Levels 2 to 5 choose their text by step 1
    /// or 2, and levels 1, 6 and 7 have a single text. Any other level or step leaves the text
    /// empty.
    /// </summary>
    private void InitGuidInfo()
    {
        int nLevelId = RamData.level;

        // The label is always Continue here, whatever the level.
        m_strGuidButtonText.text = "Continue";
        // Level 7 shows the start button and hides the hand; every other level shows the hand and
        // hides the button.
        if (nLevelId == 7)
        {
            m_goStartButton.SetActive(true);
            m_goGuideHand.SetActive(false);
        }
        else
        {
            m_goStartButton.SetActive(false);
            m_goGuideHand.SetActive(true);
        }

        string strTip = string.Empty;

        switch (nLevelId)
        {
            case 1:
                strTip = "Tap on 2 or more matched gummies to collect them!";
                break;

            case 2:
                {
                    if (m_nGuid2Index == 1)
                    {
                        strTip = "Try matching 4 gummies to see what happens!";
                    }
                    else if (m_nGuid2Index == 2)
                    {
                        strTip = "Now click the plane to see what it does!";
                    }
                    else
                    {
                        
                    }
                    break;
               }
      
            case 3:
                {
                    if (m_nGuid2Index == 1)
                    {
                        strTip = "Match 5 gummies to create a missile!";
                    }
                    else if (m_nGuid2Index == 2)
                    {
                        strTip = "Great! Tap the item to see what happens!";
                    }
                    else
                    {
                        
                    }           
                    break;   
                }

            case 4:
                {
                    if (m_nGuid2Index == 1)
                    {
                        strTip = "Now tap a match of 7 gummies!";
                    }
                    else if (m_nGuid2Index == 2)
                    {
                        strTip = "Excellent! Tap the bomb to clear its neighbors!";
                    }                
                    else
                    {
                        
                    }
                    break;     
                }
 
            case 5:
                {
                    if (m_nGuid2Index == 1)
                    {
                        strTip = "Match 9 gummies to create a very special item!";
                    }
                    else if (m_nGuid2Index == 2)
                    {
                        strTip = "Amazing! Click the UFO to collect all gummies of that color!";
                    }
                    else
                    {
                        
                    }
                    break;
                }

            case 6:
                strTip = "Tap 2 special items to make a combo!";
                break;
            case 7:
                strTip = "Bring the pandas to the ground to collect them!";
                break;

            default:
                break;
        }

        m_strGuidInfoText.text = strTip;
    }
}	
