/*
 * Builds a level's boards at scene start and then drives the preview animation that leads into
 * play. Start picks a level ID and calls InitCreate, which reads a serialized level from Resources
 * and fills one or more child "Tile Map" objects layer by layer. initLevelAllMapParams then adds
 * elements and counts targets for each map. Next, either a big-board pan (previewBigBoardMap) or a
 * slide across the sub-level maps (previewMultiMap) runs, and both end by setting up the map that
 * will be played. Shared fields such as m_curTileMap, m_nTotalSubLevelNum, m_targetInfoList and
 * m_targetParams carry state between steps, and the target methods later compare collected counts
 * with required counts.
 */
using UnityEngine;
using System.Collections;
using SODA;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine.UI;

public class LevelDataMapUtil : MonoBehaviour {
	//--------- 单例 ---------//
	public static LevelDataMapUtil instance = null;

	//--------- 编辑器变量 ---------//              
	public GameObject	    m_objEffectDir		= null;		// set
	public Material		    m_customGuideMaskMaterial		= null;		// init
	public Material		    m_customSpriteMaterial			= null;		// init
	public Material		    m_customSpriteMaskMaterial		= null;		// init
	public Material		    m_customCellMapMaskMaterial		= null;		// init
	public Material		    m_spriteDefaultMaterial			= null;
	public Material         m_ProbTileMaterial              = null;     // 概率tile
	public GameSceneUIScript m_GameSceneUI					= null;		// find
	public Canvas			m_CanvasRender					= null;		// find
	public TileSetManager 	m_tileSetManager 				= null;	
	
	/// <summary>
	/// Assigned in the inspector. Start adds all 16 to m_dictCellMapSprites keyed by sprite name,
	/// so every slot must be filled and every name must be distinct, or Dictionary.Add throws.
	/// </summary>
	public Sprite[]		    m_cellMapSprites	= new Sprite[16];
	public Dictionary<string,Sprite>	    m_dictCellMapSprites	= new Dictionary<string, Sprite>();

	/// <summary>
	/// Assigned in the inspector. Start adds all 15 to m_dictJamCellSprites keyed by sprite name,
	/// with the same rule: no empty slot and no repeated name.
	/// </summary>
	public Sprite[]		    m_jamCellSprites	= new Sprite[15];
	public Dictionary<string,Sprite>	    m_dictJamCellSprites	= new Dictionary<string, Sprite>();

	/// <summary>
	/// Set by ParseBigBoardLevelData to the number of boardNum marker tiles found on a big board.
	/// </summary>
	public int			    m_nTotalSubBoardNum = 1;		// init
	/// <summary>
	/// Number of sub-level maps. Map 0 is the child "Tile Map" and map n (n ≥ 1) is "Tile Map"+n;
	/// every lookup loop in this class uses that naming.
	/// </summary>
	public int			    m_nTotalSubLevelNum = 1;
	/// <summary>
	/// One entry per target key, summed across all sub-level maps by initTargetParams. Each entry
	/// holds collectCount and targetCount, which the completion checks compare.
	/// </summary>
	public List<TargetInfo>	m_targetInfoList	= new List<TargetInfo>();	// init
	/// <summary>
	/// Per-kind maximums (nMaxIce, nMaxNut1, …) are summed over all maps by initTargetParams;
	/// isTargetFinished compares them with the matching current counters.
	/// </summary>
	public TARGETPARAMS		m_targetParams		= new TARGETPARAMS();		// init

	// custom Probability
	public Dictionary<string, int> m_mapCustomProb = new Dictionary<string, int> ();

	// guide
	public Dictionary<string, List<Tile> > m_mapGuideMaskTiles = new Dictionary<string, List<Tile> > ();

	/// <summary>
	/// Set when the level has a single sub-level wider or taller than 9 cells.
	/// </summary>
	public bool		m_bBigBoardFlag			= false;			// 是否是大棋盘

	public int		m_nCurSubBoardIndex		= 0;                // 跟随果实所处的 sub board
	public GameObject m_goBigBoardMoveMask	= null;
	public GameObject m_goSoda1				= null;				// 汽水
	public GameObject m_goWaterBubblePS		= null;				// 汽水泡泡
	//--------- 游戏进行中变量 ---------//
	public int	m_nTotalScore		= 0;
	public float m_fPlayingTime		= 0f;
	public int	m_nLevelID			= 0;

	public TileMap m_curTileMap			= null;
	/// <summary>
	/// Index of the sub-level map being played; playNextSubLevel advances it and initRunTileMap
	/// activates that map.
	/// </summary>
	public int		m_nCurMapIndex		= 0;
	public int		m_nCurMoves			= 0;
	public bool		m_bWaitingPlayNextSubLevel	= false;
	/// <summary>
	/// Set while a preview or switch animation runs and cleared when initRunTileMap starts play on
	/// a map.
	/// </summary>
	public bool		m_bSwitchSubLevelFlag		= false;	// false:表示没在layer直接的切换中
	/// <summary>
	/// True from Start until the multi-map preview reaches its last step.
	/// </summary>
	public bool		m_bPreviewMultiMapFlag		= false;
	public bool		m_bFlyTargetTimeFlag		= false;

	public int		m_nOperateGuidNum	= 0;

	// MonoBevavior init function ==================================================
	void Awake()
	{
		if( instance == null)
		{
			instance	= this;
		}

		// Kept false in game scenes so that initLevelAllMapParams pushes targets to the game UI.
		Config.EDITOR_FLAG	= false;

		// Runs in Awake so the tween pool exists before Start or any preview queues a tween.
		LeanTween.init(2600);	// 最多2600个动画
	}

	/// <summary>
	/// Sum of both nut maximums. previewBigBoardMap_nut stops early when this is 0.
	/// </summary>
	public int getTotalCollectNuts()
	{
		return m_targetParams.nMaxNut1+m_targetParams.nMaxNut2;
	}

	/// <summary>
	/// Order matters here: materials and the tile set come first, then the UI lookups, then the
	/// sprite dictionaries, level loading with fallbacks, drop params and per-map setup, and
	/// finally the preview branch chosen by m_bBigBoardFlag.
	/// </summary>
	void Start () {

		// Empty child object named effectDir, parented to this object, as the holder for effect
		// objects.
		m_objEffectDir	= new GameObject();
		m_objEffectDir.transform.SetParent( transform );
		m_objEffectDir.name	= "effectDir";

		// Each custom material is loaded from Resources/Materials, and its shader is then set by
		// name through Shader.Find.
		m_customGuideMaskMaterial		= Resources.Load("Materials/desssMask") as Material;
		m_customGuideMaskMaterial.shader = Shader.Find("Custom/DestinationOutMask");

		m_customSpriteMaterial	= Resources.Load("Materials/customSprite") as Material;
		m_customSpriteMaterial.shader	= Shader.Find("Custom/Sprite");

		m_customSpriteMaskMaterial		= Resources.Load("Materials/customSpriteMask") as Material;
		m_customSpriteMaskMaterial.shader = Shader.Find("Custom/SpriteMask");

		m_customCellMapMaskMaterial		= Resources.Load("Materials/CellMapMask") as Material;
		m_customCellMapMaskMaterial.shader = Shader.Find("Custom/CellMapMask");

		m_spriteDefaultMaterial			= new Material( Shader.Find("Sprites/Default") );

		m_ProbTileMaterial				= Resources.Load("Materials/ProbTile") as Material;

		LoadTileSetManager();

		// Requires a scene object named "Canvas" that carries both a GameSceneUIScript and a
		// Canvas.
		GameObject guiCenterCanvas	= GameObject.Find("Canvas");
		m_GameSceneUI	= guiCenterCanvas.GetComponent<GameSceneUIScript>();
		m_CanvasRender	= guiCenterCanvas.GetComponent<Canvas>();

		// 初始化基本图素- 大块
		for( int i=0;i<16;i++ )
		{
			m_dictCellMapSprites.Add( m_cellMapSprites[i].name, m_cellMapSprites[i] );
		}
		for( int i=0;i<15;i++ )
		{
			m_dictJamCellSprites.Add( m_jamCellSprites[i].name, m_jamCellSprites[i] );
		}

		// Fallback trace: for level 12 with the two flags set (EMILYFLAG on, not a release build),
		// it tries 912, then 12, then 1. Without them it tries 12, then 1, and stops there.
		// InitCreate reports failure only when the resource does not exist.
		int nLevel = RamData.level;
		if( Config.EMILYFLAG && !Config.RELEASE_VERSION) {
			nLevel	+= 900;
		}
		bool bSuccess = InitCreate(nLevel);
		if( !bSuccess )
		{
			if( Config.EMILYFLAG && !Config.RELEASE_VERSION ) {
				nLevel	-= 900;
			}
			else{
				nLevel	= 1;
			}
			
			bSuccess = InitCreate(nLevel);
			if( !bSuccess && nLevel != 1 )
			{
				nLevel = 1;
				InitCreate(nLevel);
			}
		}
		// Stores the last ID tried; later target and drop-param lookups use this value, not
		// RamData.level.
		m_nLevelID	= nLevel;

		// Base drop properties are set for the chosen level before initLevelAllMapParams fills the
		// empty cells.
		LevelDropParamLoader.getInstance().initBaseDropElemProp( nLevel );
		initLevelAllMapParams();

		// 是否是大棋盘
		if( m_bBigBoardFlag == true )
		{
			// Big board: only "Tile Map" is used. m_bBigBoardMovingFlag marks the pan as running
			// until initBigBoardRunInfo starts play.
			m_nCurSubBoardIndex	= 0;
			string tileMapName		= "Tile Map";

			Transform		curPreviewMapTrans	= this.transform.Find( tileMapName );
			curPreviewMapTrans.gameObject.SetActive(true);

			TileMap curTileMap	= curPreviewMapTrans.gameObject.GetComponent<TileMap>();
			m_curTileMap		= curTileMap;
			m_curTileMap.m_bBigBoardMovingFlag	= true;

			int nMapWidth	= m_curTileMap.m_nTotalMapWidth;
			int	nMapHeight	= m_curTileMap.m_nTotalMapHeight;

			int	nSubBoardCount	= m_curTileMap.m_listSubBoardInfos.Count;
			if( nSubBoardCount > 0 )
			{
				// The map starts centred on the last sub-board because the pan walks from the last
				// board back to board 0. Example: an 18×18 map whose last centre is (13,4) is
				// placed at (9-13-0.5, 9-4-0.5) = (-4.5, 4.5).
				subBoardInfo	subInfo	= m_curTileMap.m_listSubBoardInfos[ nSubBoardCount-1 ];
				float	cx			= subInfo.m_nCentx;
				float	cy			= subInfo.m_nCenty;
				curPreviewMapTrans.gameObject.transform.position	= new Vector3( (nMapWidth/2.0f-cx-0.5f),(nMapHeight/2.0f-cy-0.5f), 0);
			}
			else
			{
				// With no sub-boards a 9x9 window is used, 4 being its centre cell. The window
				// starts at the top when the followed nut sits in the top 9 rows or there is no
				// nut, else at the bottom.
				float	cy	= 4f;

				Vector3 vec1;
				Vector3 vec2;
				Tile	tile	= instance.getFollowNutTile();
				int		nRow	= tile == null ? 0 : tile.m_nRow;

				// Worked example with nMapHeight 20: a nut on row 15 (>11) puts the map at y =
				// 10-4 = 6 with the window start at row 11. A nut on row 3, or no nut at all, puts
				// it at y = 10-15.5 = -5.5 with the start at row 0. previewBigBoardMap_nut then
				// tweens to the other offset.
				if( nRow > nMapHeight-9 )
				{
					vec1	= new Vector3( 0, (nMapHeight/2.0f-cy),0);
					vec2	= new Vector3( 0, (nMapHeight/2.0f-(nMapHeight-4.5f)),0);
					m_curTileMap.m_gridSubBoardStart	= new Grid( nMapHeight-9, 0 );
				}
				else
				{
					vec1	= new Vector3( 0, (nMapHeight/2.0f-(nMapHeight-4.5f)), 0);
					vec2	= new Vector3( 0, (nMapHeight/2.0f-cy-0.5f), 0);
					m_curTileMap.m_gridSubBoardStart	= new Grid( 0,0 );
				}

				m_curTileMap.gameObject.transform.position	= vec1; 
			}

			// 播放移动动画
			SodaUtil.hideProbTileImage();
			// Probability tile images stay hidden during the pan; initBigBoardRunInfo shows them
			// again. The preview waits for the loading time plus 0.3 s.
			StartCoroutine( delayPreviewBigBoardFun(Config.LOADINGTIME+0.3f) );

			m_curTileMap.initLevelCanDropNewElemFlag();
		}
		else
		{
			// The multi-map preview starts on the highest-numbered map ("Tile Map"+(N-1), or plain
			// "Tile Map" when N is 1) and steps back to map 0, which is played first.
			m_nCurMapIndex = 0;
			m_bPreviewMultiMapFlag	= true;

			// 目前，非大棋盘是没有 subBoard这个概念的所以初始化为 0
			string tileMapName		= "Tile Map";
			if( m_nTotalSubLevelNum > 1)
			{
				tileMapName	+= (m_nTotalSubLevelNum-1).ToString();
			}

			Transform	curPreviewMapTrans	= this.transform.Find( tileMapName );
			curPreviewMapTrans.gameObject.SetActive(true);
			curPreviewMapTrans.gameObject.transform.position	= new Vector3(0,0,0);
			
			StartCoroutine( delayPreviewMultiMapFun(Config.LOADINGTIME+0.3f) );
		}

		LEVELTARGETINFO	levelTargetInfo	= null;
		bool	bContainsKey	= LevelTargetInfoLoader.getInstance().m_mapLevelTargetInfos.ContainsKey( nLevel );
		if( bContainsKey )
		{
			levelTargetInfo = LevelTargetInfoLoader.getInstance().m_mapLevelTargetInfos[ nLevel ];
		}

		LEVELDROPPARAM	levelDropParam	= null;
		bool	bContainDropKey	= LevelDropParamLoader.getInstance().m_mapLevelDropParams.ContainsKey(nLevel);
		if( bContainDropKey )
		{
			levelDropParam = LevelDropParamLoader.getInstance().m_mapLevelDropParams[ nLevel ];
		}
		// The level must have an entry in m_mapLevelDropParams here; the UI move counter is seeded
		// from its nMoves.
		m_GameSceneUI.moveCount	= levelDropParam.nMoves;
	}

	/// <summary>
	/// Waits ftime seconds, then starts the recursive slide with N, the total number of sub-levels.
	/// </summary>
	public IEnumerator delayPreviewMultiMapFun( float ftime )
	{
		yield return new WaitForSeconds( ftime );
		
		previewMultiMap(m_nTotalSubLevelNum);
	}

	/// <summary>
	/// Waits ftime seconds, then starts the big-board pan.
	/// </summary>
	public IEnumerator delayPreviewBigBoardFun( float ftime )
	{
		yield return new WaitForSeconds( ftime );
		
		previewBigBoardMap();
	}

	// Update is called once per frame
	void Update () {

	}


	// load level data method ========================================================
	private bool InitCreate( int nLevelID ) 
	{
		// The startLevel_any event is reported only outside climb mode.
		if( !RamData.m_bClimbFlag )
		{
			Util.FLURRYPARAM pa;
			pa	= new Util.FLURRYPARAM();
			pa.reset();
			pa.nGameLevelID	= nLevelID;	
			Util.setFlurryInfo( "startLevel_any", pa );
		}

		string	levelFileName	= Util.getLevelNamesByLevelID( nLevelID );

		BinaryFormatter bf = new BinaryFormatter ();

		string  levelResPath	= "levels/"+levelFileName;
		// Climb mode, and any ID above 900 (which covers the +900 shift in Start), reads from the
		// OneLife5Levels subfolder.
		if( RamData.m_bClimbFlag  ||  nLevelID > 900)
		{
			levelResPath	= "levels/OneLife5Levels/"+levelFileName;
		}

		TextAsset textasset		= Resources.Load( levelResPath ) as TextAsset;
		// A missing resource is the only case that returns false; once the asset exists the method
		// returns true.
		if( textasset == null )
		{
			return false;
		}
		// The three saved formats are tried in order: LevelData, LevelDataMultiLevel, then
		// LevelDataMultiLevelCustomProb. "as" yields null when the stored object is a different
		// type.
		Stream stream			= new MemoryStream( textasset.bytes );
		LevelData data = bf.Deserialize( stream ) as LevelData;

		if( data != null ) 
		{
			ParseLevelDataVersion1( ref data );
			return true;
		}

		// Each Deserialize call advances the stream, so it is rewound before the next format is
		// tried.
		stream.Seek( 0, SeekOrigin.Begin );
		LevelDataMultiLevel multiLevelData = bf.Deserialize( stream ) as LevelDataMultiLevel;
		if( multiLevelData != null ) 
		{
			ParseLevelDataMultiLevel( ref multiLevelData );
			return true;
		}

		stream.Seek( 0, SeekOrigin.Begin );
		LevelDataMultiLevelCustomProb customProbData = bf.Deserialize( stream ) as LevelDataMultiLevelCustomProb;
		if( customProbData != null ) 
		{
			ParseLevelDataMultiLevelCustomProb( ref customProbData );
			return true;
		}
		
		return true;
	}
	/// <summary>
	/// Single-map format: every layer is built into "Tile Map". Guide masks and initBears are not
	/// handled on this path.
	/// </summary>
	private void ParseLevelDataVersion1( ref LevelData data )
	{
		m_nTotalSubLevelNum	= 1;

		int nVersion = data.nVersion;
		int nLevelID = data.nLevelID;

		// If the child is not found, this logs and returns, and InitCreate still reports success.
		Transform mapTrans = this.transform.Find("Tile Map");
		if(mapTrans == null) {
			CookieLog.Log("--- error! --- ParseLevelDataVersion1() -- transform.FindChild(Tile Map)==null");
			return ;
		}

		TileMap tileMap = mapTrans.gameObject.GetComponent<TileMap>();
		// The map is registered with SodaUtil before layers are created for it.
		SodaUtil.InitTileMapInstance( tileMap );

		tileMap.MapSize = new Vector2(data.nMapSizex, data.nMapSizey);
		tileMap.TileSize = new Vector2(1, 1);
		tileMap.TileLayers = new List< TileLayer >();
		for(int i = 0; i < data.listLayerData.Count; i++) {
			string strLayerName = data.listLayerData[i].strLayerName;
			TileLayer layer = SodaUtil.CreateLayer(tileMap);
			layer.gameObject.hideFlags = HideFlags.HideAndDontSave;
			layer.gameObject.name = strLayerName;

			List<TileParam> list = data.listLayerData[i].listTileParam;
			tileMap.TileLayers.Add(layer);
			// Layers are keyed by name, so two layers with the same name in the file would make
			// Add throw.
			tileMap.m_dictTileLayers.Add(strLayerName, layer);
			for(int j = 0; j < list.Count; j++) {
				TileParam param = list[j];
				int row = param.nRow;
				int col = param.nCol;
				string tag = param.strTag;
				// Row-major slot index, e.g. on a 9-wide map row 2, col 3 gives 2*9+3 = 21.
				int index = (int)(row * tileMap.MapSize.x + col);
				
				Tile tile = SodaUtil.getTileByTag( tag );

				if(tile == null) {
					CookieLog.Log("-------InitCreate--error!!-------");
				}

				tile.gameObject.name = "Tile_" + col + "_" + row;
				tile.m_nFallIndex = param.nFallIndex;
				tile.m_nRow	= row;
				tile.m_nCol	= col;
				tile.m_dirTag	= string.Empty;
				//计算pos
				Vector2 position = SodaUtil.GetGridIndexPosInWorldSpace( new Vector2(col, row) );
				tile.gameObject.transform.position = position;

				layer.Tiles[index] = tile;


				// Counts nut1 tiles on this map as they are placed.
				if( tag == "nut1" )
				{
					tileMap.m_nCurLevelNut1++;
				}

			}
			// Config.SORTINGLAYERS maps a layer name to a sorting layer; names not in it are used
			// as the sorting layer name directly.
			if( (Config.SORTINGLAYERS.ContainsKey(strLayerName))) {
				layer.SortingLayer = Config.SORTINGLAYERS[strLayerName];
			}else {
				layer.SortingLayer = strLayerName;
			}
		}
	}
	/// <summary>
	/// Shared by both multi-level formats. A single sub-level larger than 9 in either dimension
	/// (e.g. 9×12) goes to the big-board parser. Otherwise each sub-level n is built into its own
	/// child map.
	/// </summary>
	private void ParseListSubLevelData( ref List< SubLevelData > listSubLevelData )
	{
		int nSubLevelNum = listSubLevelData.Count;
		m_nTotalSubLevelNum	= nSubLevelNum;
		if( nSubLevelNum == 1 )
		{
			SubLevelData subData	= listSubLevelData[0];
			int nTotalMapWidth		= subData.nMapSizex;
			int nTotalMapHeigth		= subData.nMapSizey;
			if( nTotalMapWidth > 9  ||  nTotalMapHeigth > 9 )
			{
				m_bBigBoardFlag	= true;
				m_nCurSubBoardIndex	= 0;
				ParseBigBoardLevelData( ref subData );
				return;
			}
		}

		for( int nSubIndex = 0; nSubIndex < nSubLevelNum; nSubIndex++ )
		{
			SubLevelData subData	= listSubLevelData[nSubIndex];

			string tileMapName		= "Tile Map";
			// Index 0 keeps the plain name; index 3 becomes "Tile Map3".
			if( nSubIndex > 0)
			{
				tileMapName	+= nSubIndex;
			}

			Transform mapTrans	= this.transform.Find( tileMapName );
			if( mapTrans == null ) {
				CookieLog.Log("--- error! --- ParseLevelDataMultiLevel() -- transform.FindChild(Tile Map)==null");
				// Returning here also skips HideAllGuideLayers for maps already parsed.
				return ;
			}
			
			TileMap tileMap		= mapTrans.gameObject.GetComponent<TileMap>();
			SodaUtil.InitTileMapInstance( tileMap );

			// Records the map's position in the sequence on the TileMap itself.
			tileMap.m_nSubLevelIndex	= nSubIndex;

			tileMap.MapSize		= new Vector2( subData.nMapSizex, subData.nMapSizey );
			tileMap.TileSize	= new Vector2(1, 1);
			tileMap.TileLayers	= new List< TileLayer >();
			for(int i = 0; i < subData.listLayerData.Count; i++) {
				string strLayerName = subData.listLayerData[i].strLayerName;
				TileLayer layer		= SodaUtil.CreateLayer(tileMap);
				layer.gameObject.hideFlags	= HideFlags.HideAndDontSave;
				layer.gameObject.name		= strLayerName;
				
				List<TileParam> list = subData.listLayerData[i].listTileParam;
				tileMap.TileLayers.Add(layer);
				tileMap.m_dictTileLayers.Add(strLayerName, layer);
				for(int j = 0; j < list.Count; j++) {
					TileParam param = list[j];
					int row = param.nRow;
					int col = param.nCol;
					string tag = param.strTag;
					// Row-major index by map width, as in the single-map parser.
					int index	= (int)( row*tileMap.MapSize.x + col );

					Tile tile = SodaUtil.getTileByTag( tag );
					if(tile == null) {
						CookieLog.Log("-------InitCreate--error!!-------" + tag +": "+ col +", "+ row);
					}
					
					tile.gameObject.name = "Tile_" + col + "_" + row;
					tile.m_nFallIndex	= param.nFallIndex;
					tile.m_nRow			= row;
					tile.m_nCol			= col;
					tile.m_dirTag		= string.Empty;

					//计算pos
					Vector2 position = SodaUtil.GetGridIndexPosInWorldSpace( new Vector2(col, row) );
					tile.gameObject.transform.position = position;
					
					layer.Tiles[index] = tile;

					if( tag == "nut1" )
					{
						tileMap.m_nCurLevelNut1++;
					}

					// guide layer
					if( tag.Contains("guideMask") && nSubIndex  ==  0)
					{
						bool bContainsKey	= m_mapGuideMaskTiles.ContainsKey( tag );
						if( bContainsKey == true )
						{
							m_mapGuideMaskTiles[ tag ].Add( tile );
						}
						else
						{
							List<Tile>	listMaskTiles	= new List<Tile>();
							listMaskTiles.Add( tile );
							m_mapGuideMaskTiles.Add( tag, listMaskTiles );
						}
					}
				}

				if( Config.SORTINGLAYERS.ContainsKey(strLayerName) ) 
				{
					layer.SortingLayer	= Config.SORTINGLAYERS[strLayerName];
				}
				else 
				{
					layer.SortingLayer = strLayerName;
				}
			}
			
			// Bears are set up per map once all of its layers exist.
			tileMap.initBears();
		}
		
		// Guide masks start hidden; initGuideMaskLayer shows one step at a time.
		HideAllGuideLayers();
	}

	/// <summary>
	/// On the first call the soda and bubble objects are switched on; every call then sets the
	/// water top to fTop.
	/// </summary>
	public void waterRise( float fTop )
	{
		bool bActive		= m_goSoda1.activeSelf;
		if( ! bActive )
		{
			m_goSoda1.SetActive( true );
			m_goWaterBubblePS.SetActive( true );
		}

		Water2DScript	water2D		= m_goSoda1.GetComponent<Water2DScript>();
		water2D.setWaterTop( fTop );
	}

	private void HideAllGuideLayers()
	{
		foreach( string key in m_mapGuideMaskTiles.Keys )
		{
			List<Tile>	list	= m_mapGuideMaskTiles[ key ];

			int nCount	= list.Count;
			for( int ii=0; ii<nCount; ii++ )
			{
				Tile tile	= list[ii];
				tile.gameObject.SetActive( false );
			}
		}
	}

	/// <summary>
	/// Runs only for levels that need guide info and are at most 7. Step n hides the tiles of
	/// "guideMask"+(n-1) and shows "guideMask"+n; e.g. step 2 hides guideMask1 and shows
	/// guideMask2, while step 1 hides nothing. Each key used must exist in m_mapGuideMaskTiles, or
	/// the indexer throws.
	/// </summary>
	public void initGuideMaskLayer( int nGuideIndex )
	{
		int nLevel	= RamData.level;
		bool bNeedWalkThrough	= Util.isNeedGuideInfo( nLevel );
		if( ! bNeedWalkThrough )
		{
			return;
		}

		if( nLevel > 7)
		{
			return;
		}

		if( nGuideIndex > 1)
		{
			//关闭前一步引导
			int nPreIndex			= nGuideIndex-1;
			string key				= "guideMask"+nPreIndex;
			List<Tile> tileList		=  m_mapGuideMaskTiles[ key ];
			int nTileCount			= tileList.Count;
			for( int ii=0; ii<nTileCount; ii++ )
			{
				Tile tile	= tileList[ii];
				tile.gameObject.SetActive( false );
			}
		}

		//打开现在引导
		string curKey			= "guideMask"+nGuideIndex;
		List<Tile> guideList	= m_mapGuideMaskTiles[ curKey ];
		int nCurCount			= guideList.Count;
		for( int ii=0; ii<nCurCount; ii++ )
		{
			Tile tile	= guideList[ii];
			tile.gameObject.SetActive( true );
			// Each shown tile is drawn with the guideMask sprite on the bubble sorting layer at
			// order -1, using the destination-out mask material loaded in Start.
			SpriteRenderer renderer	= tile.GetComponent<SpriteRenderer>();
			Sprite sp				= Resources.Load<Sprite>( "animation_resource/guideMask" );
			renderer.sprite			= sp;
			renderer.sortingLayerName	= "bubble";
			renderer.sortingOrder	= -1;
			renderer.material	= instance.m_customGuideMaskMaterial;
		}
	}

	private void ParseLevelDataMultiLevelCustomProb( ref LevelDataMultiLevelCustomProb data )
	{

		int nVersion	= data.nVersion;
		int nLevelID	= data.nLevelID;

		// The probability table is set before the maps are built.
		m_mapCustomProb	= data.mapCustomProb;

		List< SubLevelData > subData = data.listSubLevelData;
		ParseListSubLevelData( ref subData );
	}

	private void ParseLevelDataMultiLevel( ref LevelDataMultiLevel data )
	{
		int nVersion = data.nVersion;
		int nLevelID = data.nLevelID;

		List< SubLevelData > subData = data.listSubLevelData;
		ParseListSubLevelData( ref subData );
	}
	/// <summary>
	/// Builds the whole oversized board into "Tile Map" and then derives 9×9 sub-boards from marker
	/// tiles on the boardNum layer.
	/// </summary>
	private void ParseBigBoardLevelData( ref SubLevelData subData  )
	{
		string tileMapName		= "Tile Map";
		
		Transform mapTrans	= this.transform.Find( tileMapName );
		if( mapTrans == null ) {
			CookieLog.Log("--- error! --- ParseLevelDataMultiLevel() -- transform.FindChild(Tile Map)==null");
			return ;
		}
		
		TileMap tileMap		= mapTrans.gameObject.GetComponent<TileMap>();
		SodaUtil.InitTileMapInstance( tileMap );

		tileMap.m_nSubLevelIndex	= 0;

		tileMap.m_bBigBoardFlag		= true;
		// The full width and height are stored on the map and used both for slot indices and for
		// the later pan and window math.
		tileMap.m_nTotalMapWidth	= subData.nMapSizex;
		tileMap.m_nTotalMapHeight	= subData.nMapSizey;	
		tileMap.m_nCurSubBoardIndex	= 0;

		tileMap.MapSize		= new Vector2( subData.nMapSizex, subData.nMapSizey );
		tileMap.TileSize	= new Vector2(1, 1);
		tileMap.TileLayers	= new List< TileLayer >();
		for(int i = 0; i < subData.listLayerData.Count; i++) {
			string strLayerName = subData.listLayerData[i].strLayerName;
			TileLayer layer		= SodaUtil.CreateLayer(tileMap);
			layer.gameObject.hideFlags	= HideFlags.HideAndDontSave;
			layer.gameObject.name		= strLayerName;
			
			List<TileParam> list = subData.listLayerData[i].listTileParam;
			tileMap.TileLayers.Add(layer);
			tileMap.m_dictTileLayers.Add(strLayerName, layer);
			for(int j = 0; j < list.Count; j++) {
				TileParam param = list[j];
				int row = param.nRow;
				int col = param.nCol;
				string tag = param.strTag;
				int index = row * tileMap.m_nTotalMapWidth + col;
				
				Tile tile = SodaUtil.getTileByTag( tag );
				if(tile == null) {
					CookieLog.Log("-------InitCreate--error!!-------" + tag);
				}
				
				tile.gameObject.name = "Tile_" + col + "_" + row;
				tile.m_nFallIndex = param.nFallIndex;
				tile.m_nRow = row;
				tile.m_nCol = col;
				tile.m_dirTag	= string.Empty;
				//计算pos
				Vector2 position = SodaUtil.GetGridIndexPosInWorldSpace( new Vector2(col, row) );
				tile.gameObject.transform.position = position;
				
				layer.Tiles[index] = tile;

				if( tag == "nut1" )
				{
					tileMap.m_nCurLevelNut1++;
				}

			}
			
			bool bContainsKey	= Config.SORTINGLAYERS.ContainsKey(strLayerName);
			if( bContainsKey )
			{
				layer.SortingLayer = Config.SORTINGLAYERS[strLayerName];
			}
			else
			{
				layer.SortingLayer = strLayerName;
			}
		}
		
		// Bears are set up before the sub-board scan, once all layers are filled.
		tileMap.initBears();

		// 初始化小宫格数目
		TileLayer	layerBoardNum	= SodaUtil.getLayerByName( "boardNum" );
		if( layerBoardNum == null )
		{
			CookieLog.Log("------error!------");
			return;
		}
		int		nCurSubBoardIndex	= 0;
		for( int nY=0; nY<tileMap.m_nTotalMapHeight; nY++)
		{
			for( int nX=0; nX<tileMap.m_nTotalMapWidth; nX++)
			{
				int	index	= tileMap.m_nTotalMapWidth*nY + nX;
				Tile boardTile	= layerBoardNum.Tiles[ index ];
				if( boardTile == null )
				{
					// 这个格子是填充物
					continue;
				}
				// The sixth character of the marker tag is read as a single-digit sub-board index,
				// so the tag must be at least six characters long and that character must be a
				// digit.
				string strIndex		= (boardTile.m_strTag).Substring(5,1);
				nCurSubBoardIndex	= int.Parse( strIndex );
				subBoardInfo	subInfo	= new subBoardInfo();
				subInfo.m_nSubBoardIndex	= nCurSubBoardIndex;
				// The marker marks a sub-board's centre cell; a centre at (13,4) gives a 9×9 board
				// starting at (9,0).
				subInfo.m_nCentx	= boardTile.m_nCol;
				subInfo.m_nCenty	= boardTile.m_nRow;
				subInfo.m_nStartx	= boardTile.m_nCol - 4;
				subInfo.m_nStarty	= boardTile.m_nRow - 4;
				subInfo.m_nWidth	= 9;
				subInfo.m_nHeight	= 9;
				tileMap.m_listSubBoardInfos.Add( subInfo );
			}
		}
		m_nTotalSubBoardNum	= tileMap.m_listSubBoardInfos.Count;
		// Sorted by sub-board index so that entry 0 is the board that play starts on and the last
		// entry is where the pan begins.
		tileMap.m_listSubBoardInfos.Sort( delegate( subBoardInfo p1, subBoardInfo p2)
		                                 {
			return p1.m_nSubBoardIndex.CompareTo( p2.m_nSubBoardIndex );
		});
	}

	// run map ==================================================
	public void playNextSubLevel()
	{
		if( m_nTotalSubLevelNum < 2 )
		{
			return;
		}

		if( m_nCurMapIndex == m_nTotalSubLevelNum-1 )
		{
			return;
		}

		m_nCurMapIndex ++;
		m_bSwitchSubLevelFlag	= true;

		// From index 1 to 2: the current map is "Tile Map1" and the next is "Tile Map2". From 0 to
		// 1, the current map is plain "Tile Map".
		string nextMapName	= "Tile Map"+m_nCurMapIndex;
		string curMapName	= "Tile Map"; 
		if( m_nCurMapIndex > 1)
		{
			curMapName	+= (m_nCurMapIndex-1);
		}

		Transform	curPreviewMapTrans	= this.transform.Find( curMapName );
		Transform	nextPreViewMapTrans	= this.transform.Find( nextMapName );

		// The next map becomes current and registered with SodaUtil before its slide starts.
		m_curTileMap	= nextPreViewMapTrans.gameObject.GetComponent<TileMap>();
		SodaUtil.InitTileMapInstance( m_curTileMap );
		nextPreViewMapTrans.gameObject.SetActive(true);

		// The preview left each later map parked at x = 10. Over 2 s the outgoing map moves to x =
		// -15 and the incoming one to the origin, and play is set up only when the incoming tween
		// completes.
		LTDescr ltcur	= LeanTween.move( curPreviewMapTrans.gameObject, new Vector2(-15,0), 2.0f ).setEase( LeanTweenType.easeInOutSine );
		LTDescr ltnew	= LeanTween.move( nextPreViewMapTrans.gameObject, new Vector2(0,0), 2.0f ).setEase( LeanTweenType.easeInOutSine );
		ltnew.setOnComplete( ()=>{

			initRunTileMap( m_nCurMapIndex );

		});
	}

	/// <summary>
	/// Walks the maps in order. The map at nCurMapIndex is activated, set up and made current, and
	/// the loop returns there, so later maps are not touched. The map just before it has its
	/// elemBear tiles destroyed and is hidden.
	/// </summary>
	private void initRunTileMap( int nCurMapIndex )
	{
		m_bSwitchSubLevelFlag	= false;
		for( int ii=0; ii<m_nTotalSubLevelNum; ii++)
		{
			string mapName		= "Tile Map";
			if( ii > 0)
			{
				mapName	+= ii;
			}

			Transform mapTrans	= this.transform.Find( mapName );
			if(mapTrans == null) {
				CookieLog.Log("--- error! --- setRunTileMap() -- transform.FindChild(Tile Map)==null");
				return ;
			}
			TileMap tileMap		= mapTrans.gameObject.GetComponent<TileMap>();
			
			if( ii == nCurMapIndex )
			{
				mapTrans.gameObject.transform.position	= new Vector3(0,0,0);

				m_curTileMap	= tileMap;
				SodaUtil.InitTileMapInstance( m_curTileMap );
				mapTrans.gameObject.SetActive(true);

				tileMap.m_nSubLevelIndex	= ii; 
				tileMap.initTileMap();
				// Moves are seeded only when map 0 starts, so later sub-levels continue with the
				// moves left over.
				if( nCurMapIndex == 0)
				{
					LEVELDROPPARAM	levelDropParam	= LevelDropParamLoader.getInstance().getDropParamByLevelID( m_nLevelID );
					m_nCurMoves	= levelDropParam.nMoves;
				}
				tileMap.initLevelCanDropNewElemFlag();
				return;
			}
			else if( ii == nCurMapIndex-1 )
			{
				SodaUtil.InitTileMapInstance( tileMap );
				// 清理 bear
				TileLayer bearLayer	= SodaUtil.getLayerByName( "elemBear" );
				// Last slot index, e.g. 80 on a 9×9 map.
				int	nLastIndex	= (int)( tileMap.MapSize.x*tileMap.MapSize.y-1 );
				for( int kk=0; kk<=nLastIndex; kk++)
				{
					Tile tile	= bearLayer.Tiles[ kk ];
					if( tile == null )
					{
						continue;
					}
					DestroyObject( tile.gameObject );
					tile	= null;
				}

				mapTrans.gameObject.SetActive(false);
				tileMap.gameObject.SetActive(false);
				continue;
			}
		}
	}

	/// <summary>
	/// Recursive preview: the argument counts down from N. Each step slides "Tile Map"+(k-1) from
	/// the origin to x = 10 and the map below it from x = -10 to the origin. With N = 3 the steps
	/// are Map2→Map1, then Map1→"Tile Map", then the finish branch.
	/// </summary>
	private void previewMultiMap( int nPreviewMapIndex)
	{
		m_bSwitchSubLevelFlag	= true;
		// Finish branch: map 0 starts play, the target preview shows after 0.2 s, and either the
		// guide runs after 2.2 s or the settings button is enabled.
		if( nPreviewMapIndex < 2 )
		{
			// preview end,
			m_bPreviewMultiMapFlag	= false;
			
			initRunTileMap( m_nCurMapIndex );

			m_curTileMap.delayShowPreviewTarget(0.2f);

			bool bNeedWalkThrough	= Util.isNeedGuideInfo( RamData.level );
			if( bNeedWalkThrough )
			{
				m_curTileMap.m_bGuidTime	= true;
				m_curTileMap.delayShowGuideInfo(2.2f);
			}
			else
			{
				m_GameSceneUI.setSettingButtonEnable( true );
			}
			return ;
		}

		if( m_nTotalSubLevelNum < 2 )
		{
			return;
		}

		int nLastMapIndex	= nPreviewMapIndex - 1;

		string curMapName	= "Tile Map"+nLastMapIndex;
		string nextMapName	= "Tile Map"; 
		if( nLastMapIndex > 1) {
			nextMapName	+= (nLastMapIndex-1);
		}

		Transform	curPreviewMapTrans	= this.transform.Find( curMapName );
		Transform	nextPreViewMapTrans	= this.transform.Find( nextMapName );

		nextPreViewMapTrans.gameObject.SetActive(true);
		curPreviewMapTrans.gameObject.transform.position	= new Vector3(0,0,0);
		nextPreViewMapTrans.gameObject.transform.position	= new Vector3(-10,0,0);

		// 2 s per step for up to 3 maps, shortened by 0.4 s per extra map: 4 maps take 1.6 s per
		// step and 5 maps take 1.2 s.
		float fTime		= 2;
		if( m_nTotalSubLevelNum > 3)
		{
			fTime	= 2-(m_nTotalSubLevelNum-3)*0.4f; 
		}
		LTDescr ltcur	= LeanTween.move( curPreviewMapTrans.gameObject, new Vector2(10,0), fTime ).setEase( LeanTweenType.easeInOutSine );
		LTDescr ltnew	= LeanTween.move( nextPreViewMapTrans.gameObject, new Vector2(0,0), fTime ).setEase( LeanTweenType.easeInOutSine );
		// The next step begins only after the incoming tween ends, so only two maps are ever
		// moving at once.
		ltnew.setOnComplete( ()=>{

			curPreviewMapTrans.gameObject.SetActive(false);
			previewMultiMap( nPreviewMapIndex-1 );

		});
	}

	/// <summary>
	/// Single-pass preview in which all maps move at the same time with staggered durations, ending
	/// in the same run setup as previewMultiMap.
	/// </summary>
	private void previewMultiMap_new( )
	{
		m_bSwitchSubLevelFlag	= true;
		if( m_nTotalSubLevelNum < 2 )
		{
			// preview end,
			m_bPreviewMultiMapFlag	= false;
			
			initRunTileMap( m_nCurMapIndex );
			
			m_curTileMap.delayShowPreviewTarget(0.2f);
			
			bool bNeedWalkThrough	= Util.isNeedGuideInfo( RamData.level );
			if( bNeedWalkThrough )
			{
				m_curTileMap.m_bGuidTime	= true;
				m_curTileMap.delayShowGuideInfo(2.2f);
			}

			return ;
		}

		// With N = 3: "Tile Map1" starts at x = -10 and reaches x = 10 in 4.4 s. mapTrans is
		// declared inside the loop body, so each completion lambda hides its own map.
		for( int ii=1; ii<m_nTotalSubLevelNum-1; ii++ )
		{
			string mapName		= "Tile Map"+ii;
			
			Transform	mapTrans	= this.transform.Find( mapName );
			
			mapTrans.gameObject.SetActive(true);
			mapTrans.gameObject.transform.position	= new Vector3( -10*ii,0,0 );
			
			float fSubTime		= 2.2f*(ii+1);

			LTDescr ltdes	= LeanTween.move( mapTrans.gameObject, new Vector2(10,0), fSubTime ).setEase( LeanTweenType.easeInOutSine );
			ltdes.setOnComplete( ()=>{
				mapTrans.gameObject.SetActive(false);
			});
		}

		int nLastMapIndex	= m_nTotalSubLevelNum - 1;

		string curMapName	= "Tile Map"+nLastMapIndex;
		string nextMapName	= "Tile Map"; 

		Transform	curPreviewMapTrans	= this.transform.Find( curMapName );
		Transform	nextPreViewMapTrans	= this.transform.Find( nextMapName );

		nextPreViewMapTrans.gameObject.SetActive(true);
		curPreviewMapTrans.gameObject.transform.position	= new Vector3(0,0,0);
		nextPreViewMapTrans.gameObject.transform.position	= new Vector3( -10*nLastMapIndex,0,0 );

		// The last map leaves in 2 s while "Tile Map" arrives from x = -10*(N-1) over 2.2*(N-1) s
		// (4.4 s when N = 3); play begins on arrival.
		float fTime		= 2.2f*(nLastMapIndex);

		LTDescr ltcur	= LeanTween.move( curPreviewMapTrans.gameObject, new Vector2(10,0), 2.0f ).setEase( LeanTweenType.easeInOutSine );
		LTDescr ltnew	= LeanTween.move( nextPreViewMapTrans.gameObject, new Vector2(0,0), fTime ).setEase( LeanTweenType.easeInOutSine );
		ltnew.setOnComplete( ()=>{
			
			curPreviewMapTrans.gameObject.SetActive(false);
			m_bPreviewMultiMapFlag	= false;
			
			initRunTileMap( m_nCurMapIndex );
			
			m_curTileMap.delayShowPreviewTarget(0.2f);
			
			bool bNeedWalkThrough	= Util.isNeedGuideInfo( RamData.level );
			if( bNeedWalkThrough )
			{
				m_curTileMap.m_bGuidTime	= true;
				m_curTileMap.delayShowGuideInfo(2.2f);
			}
		});
	}

	/// <summary>
	/// Pans the big board from the last sub-board to sub-board 0. A board without sub-boards uses
	/// the nut-following version instead.
	/// </summary>
	private void previewBigBoardMap()
	{
		int	nSubBoardCount	= m_curTileMap.m_listSubBoardInfos.Count;
		if( nSubBoardCount == 0 )
		{
			// no subboard
			previewBigBoardMap_nut();
			return;
		}

		subBoardInfo	subInfo	= m_curTileMap.m_listSubBoardInfos[ nSubBoardCount-1 ];
		float	cx			= subInfo.m_nCentx;
		float	cy			= subInfo.m_nCenty;

		int nMapWidth	= m_curTileMap.m_nTotalMapWidth;
		int	nMapHeight	= m_curTileMap.m_nTotalMapHeight;
		m_curTileMap.gameObject.transform.position	= new Vector3( (nMapWidth/2.0f-cx-0.5f),(nMapHeight/2.0f-cy-0.5f), 0 );
		// A single sub-board has nowhere to pan to, so play starts on it.
		if( nSubBoardCount == 1 )
		{
			m_curTileMap.m_bBigBoardMovingFlag	= false;
			initBigBoardRunInfo();
			return;
		}


		// Four points per hop, and both control points equal the hop's ends, so each hop of the
		// Bezier path is a straight segment. Three boards give 8 points: hop 2→1, then hop 1→0.
		int		nPoints		= 4*(nSubBoardCount-1);
		Vector3[]	aPath	= new Vector3[ nPoints ];
		int	nHopIndex	= 0;
		for( int ii=nSubBoardCount-1; ii>0; ii--)
		{
			//计数时目的是正序的播放，所以顺序要倒过来(开始是最后一个board)
			subInfo		= m_curTileMap.m_listSubBoardInfos[ ii ];
			float fx	= subInfo.m_nCentx;
			float fy	= subInfo.m_nCenty;
			fx	= nMapWidth/2.0f-fx-0.5f;
			fy	= nMapHeight/2.0f-fy-0.5f;

			subInfo		= m_curTileMap.m_listSubBoardInfos[ ii-1 ];
			float tx	= subInfo.m_nCentx;
			float ty	= subInfo.m_nCenty;
			tx	= nMapWidth/2.0f-tx-0.5f;
			ty	= nMapHeight/2.0f-ty-0.5f;

			aPath[ 4*nHopIndex+0 ]	= new Vector3( fx, fy, -5);
			aPath[ 4*nHopIndex+1 ]	= new Vector3( fx, fy, -5);
			aPath[ 4*nHopIndex+2 ]	= new Vector3( tx, ty, -5);
			aPath[ 4*nHopIndex+3 ]	= new Vector3( tx, ty, -5);
			nHopIndex ++;
		}
		LTBezierPath	path	= new LTBezierPath(aPath);

		// The duration grows with the board count, e.g. 3 boards pan for 4.5 s.
		float fTime		= nSubBoardCount*1.5f;
		LTDescr lt	= LeanTween.move( m_curTileMap.gameObject, path.pts, fTime ).setEase( LeanTweenType.easeInOutSine).setOrientToPath2d(false);
		lt.setOnComplete( ()=>
		{
			m_curTileMap.m_bBigBoardMovingFlag	= false;
			initBigBoardRunInfo();
		});
	}

	// 大棋盘初始化当前位置
	private void initBigBoardRunInfo()
	{
		// 初始化tileMap 和 相关pool
		SodaUtil.InitTileMapInstance( m_curTileMap );

		m_curTileMap.m_nCurSubBoardIndex	= 0;
		m_curTileMap.initTileMap();
		
		m_curTileMap.InitBigBoardCellMap();

		// 初始化move数目
		LEVELDROPPARAM	levelDropParam	= LevelDropParamLoader.getInstance().getDropParamByLevelID( m_nLevelID );
		m_nCurMoves	= levelDropParam.nMoves;
		
		SodaUtil.showProbTileImage();
		m_curTileMap.delayShowPreviewTarget( 0.65f );

		m_GameSceneUI.setSettingButtonEnable( true );
	}

	/// <summary>
	/// Pans a big board that has no sub-boards toward the end holding the followed nut. With
	/// nMapHeight 20, a nut on row 15 tweens the map to y = -5.5 with the window starting at row
	/// 11, and a nut on row 3 tweens to y = 5.5 with the window at row 0. The tween lasts 20*0.15 =
	/// 3 s.
	/// </summary>
	private void previewBigBoardMap_nut()		// 果子移动动画版本
	{
		int	nNutNum	= getTotalCollectNuts();
		if( nNutNum == 0 )
		{
			Debug.Log("-------error!!--------");
			return;
		}

		float	cy			= 4f;
		int nMapWidth	= m_curTileMap.m_nTotalMapWidth;
		int	nMapHeight	= m_curTileMap.m_nTotalMapHeight;

		Vector3	vec;
		Tile	tile	= instance.getFollowNutTile();
		// A nut must be on the elem layer here, because the result of getFollowNutTile is used
		// directly.
		int		nRow	= tile.m_nRow;

		if( nRow > nMapHeight-9 )
		{
			vec	= new Vector3( 0, (nMapHeight/2.0f-(nMapHeight-4.5f)), 0);
			m_curTileMap.m_gridSubBoardStart	= new Grid( nMapHeight-9, 0 );
		}
		else
		{
			vec	= new Vector3( 0, (nMapHeight/2.0f-cy-0.5f), 0);
			m_curTileMap.m_gridSubBoardStart	= new Grid( 0, 0 );
		}

		float fTime		= nMapHeight*0.15f;
		LTDescr lt	= LeanTween.move( m_curTileMap.gameObject, vec, fTime ).setEase( LeanTweenType.easeInOutSine);
		lt.setOnComplete( ()=>
		                 {
			m_curTileMap.m_bBigBoardMovingFlag	= false;
			initBigBoardRunInfo();

			// The followed nut is looked up again after play setup and stored on the map.
			m_curTileMap.m_followNutTile	= getFollowNutTile();
		});
	}

	/// <summary>
	/// Scans the elem layer of m_curTileMap from the highest row down, left to right within each
	/// row, and returns the first tile whose tag contains "nut". With nuts at row 3 and row 10 it
	/// returns the one on row 10; with no nut it returns null.
	/// </summary>
	public Tile getFollowNutTile()
	{
		TileLayer layer = SodaUtil.getLayerByName("elem");
		for(int j = (int)m_curTileMap.MapSize.y-1; j >= 0; j--) {
			for(int i = 0; i < m_curTileMap.MapSize.x; i++) {
				int index = (int)(m_curTileMap.MapSize.x*j + i);
				Tile tile = layer.Tiles[index];
				if( tile == null )
				{
					continue;
				}
				if( tile.m_strTag.Contains("nut") )
				{
					return tile;
				}
			}
		}
		return null;
	}



	// tile kinds init func ==================================================
	private void initLevelAllMapParams()
	{
		List<int>	listTargetNum	= new List<int>();
		for( int nMapIndex = 0;nMapIndex < m_nTotalSubLevelNum ; nMapIndex++ )
		{
			string mapName		= "Tile Map";
			if( nMapIndex > 0)
			{
				mapName	+= nMapIndex;
			}

			Transform mapTrans	= this.transform.Find( mapName );
			if(mapTrans == null) {
				CookieLog.Log("--- error! --- initLevelAllMapElems() -- transform.FindChild(Tile Map)==null");
				return ;
			}
			TileMap tileMap		= mapTrans.gameObject.GetComponent<TileMap>();
			SodaUtil.InitTileMapInstance( tileMap);
			m_curTileMap	= tileMap;

			initTileMapElem( ref tileMap );
			int	nSubTargetNum	= initTargetParams( ref tileMap, nMapIndex );
			listTargetNum.Add( nSubTargetNum );
		}

		// The per-map counts let the UI divide the target display between sub-levels.
		if( ! Config.EDITOR_FLAG )
		{
			instance.m_GameSceneUI.initTargetInfo(ref m_targetInfoList);
			m_GameSceneUI.InitTargetDividePosition( listTargetNum );
		}
	}
	
	/// <summary>
	/// Prepares one map's elements. The map must have both dir and elem layers, or nothing happens.
	/// </summary>
	private void initTileMapElem( ref TileMap tileMap ) {
		TileLayer dirLayer = SodaUtil.getLayerByName("dir");
		if(dirLayer == null) {
			return ;
		}
		TileLayer elemLayer = SodaUtil.getLayerByName("elem");
		if(elemLayer == null) {
			return;
		}
		//dict中作相关处理
		for(int j = 0; j < tileMap.MapSize.x; j++) {
			for(int i = 0; i < tileMap.MapSize.y; i++) {
				int index = (int)(tileMap.MapSize.x*i + j);
				Tile tile = dirLayer.Tiles[index];
				string tagDir	= string.Empty;
				if( tile == null )
				{
					// 没有使用方向标，那么就是必掉的
					tagDir = string.Format("dir{0}",(j+1));
					tile = SodaUtil.getTileByTag( tagDir );
					tile.m_nRow	= i;
					tile.m_nCol	= j;
					tile.m_dirTag	= tagDir;
					//计算pos
					Vector2 position = SodaUtil.GetGridIndexPosInWorldSpace( new Vector2(j, i) );
					tile.gameObject.transform.position = position;
					dirLayer.Tiles[index] = tile;
				}
				// The direction tag comes from the GameObject tag and is copied onto any element
				// in the same cell.
				tile.m_dirTag	= tile.gameObject.tag;

				Tile tileElem	= elemLayer.Tiles[index];
				if( tileElem != null )
				{
					tileElem.m_dirTag	= tile.m_dirTag;
				}

				if(tileMap.m_dictTilesDir.ContainsKey(tile.m_dirTag)) {
					tileMap.m_dictTilesDir[tile.m_dirTag].Add(tile);
				}else {
					List<Tile> list = new List<Tile>();
					list.Add(tile);
					tileMap.m_dictTilesDir.Add(tile.m_strTag, list);
				}
			}
		}
		
		int nDirKindCount	= tileMap.m_dictTilesDir.Count;
		//先排序, 以 nFallIndex 排序
		foreach( string key in tileMap.m_dictTilesDir.Keys ) {
			List<Tile> list = tileMap.m_dictTilesDir[key];
			// Fall order: ascending nFallIndex, ties broken by descending column. (1,col 0),
			// (2,col 3), (2,col 5) sort as (1,0), (2,5), (2,3).
			list.Sort( delegate(Tile p1, Tile p2) {
				int nRet = p1.m_nFallIndex.CompareTo( p2.m_nFallIndex );
				if(nRet == 0)
					return p2.m_nCol.CompareTo( p1.m_nCol );
				return nRet;
			});
		}
		
		//检查是不是要自动填充elem
		AutoFillElemGrid( ref tileMap );
		for(int j = 0; j < tileMap.MapSize.x; j++) {
			for(int i = 0; i < tileMap.MapSize.y; i++) {
				int index = (int)(tileMap.MapSize.x*i + j);
				Tile tile = elemLayer.Tiles[index];
				if(tile != null) {
					tile.m_nRow	= i;
					tile.m_nCol	= j;

					string tag = tile.m_strTag; 
					// Tag substrings are checked in this order and the first match wins, so a tag
					// containing both "_fish" and "_5" is typed as FISH.
					if(tag.Contains("_fish")) {
						tile.m_enumPropType	= enumPROPTYPE.PropType_FISH;
					} else if(tag.Contains("_4V")) {
						tile.m_enumPropType	= enumPROPTYPE.PropType_4V;
					} else if(tag.Contains("_4H")) {
						tile.m_enumPropType	= enumPROPTYPE.PropType_4H;
					} else if(tag.Contains("_T")) {
						tile.m_enumPropType	= enumPROPTYPE.PropType_T;
					} else if(tag.Contains("_5")) {
						tile.m_enumPropType	= enumPROPTYPE.PropType_5;
					}else {
						tile.m_enumPropType	= enumPROPTYPE.PropType_NULL;
					}
				}

				Tile tileDir	= dirLayer.Tiles[index];
				if( tileDir != null )
				{
					tileDir.m_nRow	= i;
					tileDir.m_nCol	= j;
				}
			}
		}

		// The inner break leaves only the row loop; the check after it then leaves the column loop
		// once the map is marked as a soda level.
		TileLayer sodaLayer	= SodaUtil.getLayerByName("soda");
		for(int j = 0; j < tileMap.MapSize.x; j++)
		{
			for(int i = 0; i < tileMap.MapSize.y; i++)
			{
				int index = (int)(tileMap.MapSize.x*i + j);
				Tile tile = elemLayer.Tiles[index];
				if( tile != null )
				{
					string	strTag	= tile.m_strTag;
					if( strTag.Contains("_bottle") )
					{
						tileMap.m_bSodaLevel	= true;
						break;
					}
				}

				Tile sodaTile	= sodaLayer.Tiles[index];
				if(sodaTile != null) 
				{
					tileMap.m_bSodaLevel	= true;
					break;
				}
			}
			if( tileMap.m_bSodaLevel)
			{
				break;
			}
		}

		for(int j = 0; j < tileMap.MapSize.x; j++) {
			for(int i = 0; i < tileMap.MapSize.y; i++) {
				int index = (int)(tileMap.MapSize.x*i + j);
				Tile tile = elemLayer.Tiles[index];
				if( tile == null )
				{
					continue;
				}

				// Each element starts at most one idle animation, chosen in the order gingerman,
				// bottle, nut1.
				if( tile.isGingerman() )
				{
					tile.playGingermanBreath();
					continue;
				}
				if( tile.isBottleElem() )
				{
					tile.playBottleBreathAnim();
					continue;
				}
				if( tile.m_strTag == "nut1" )
				{
					tile.playBubbleBearIdle();
				}
			}
		}

		TileLayer bearLayer	= SodaUtil.getLayerByName( "elemBear" );
		for(int j = 0; j < tileMap.MapSize.x; j++)
		{
			for(int i = 0; i < tileMap.MapSize.y; i++)
			{
				int index = (int)(tileMap.MapSize.x*i + j);
				Tile tile = bearLayer.Tiles[index];
				if( tile == null )
				{
					continue;
				}
				tile.playElemBearbreath();
			}
		}

		tileMap.InitJamLayerGridInfo();
		tileMap.InitMetaCellMap();
		tileMap.hideMetaAndDirLayer();		// hidden other layer

		// 初始化传送带位置
		SodaConveyorUtil.initConveyors( tileMap );

		int nSodaLine	= SodaUtil.getSodaLine();
		if( nSodaLine > -1 || tileMap.m_bSodaLevel )
		{
			float	mapHeigh	= m_curTileMap.MapSize.y;
			float	fBaseLine	= mapHeigh/2 + 0.5f;
			float	newMax		= nSodaLine + 1 - fBaseLine;
			instance.waterRise( newMax );
		}

		// 新手提示
		bool	bNeedDirTip		= Util.isNeedDirTip( m_nLevelID );
		if( bNeedDirTip )
		{
			// The direction tip is added as a component only for levels that need it.
			this.gameObject.AddComponent<GridDirObj>();
		}
	}
	
	/// <summary>
	/// Fills empty cells with random elements. A cell is skipped when the noInit layer holds a tile
	/// there or when SodaUtil.isNeedFillGrid rejects it.
	/// </summary>
	private void AutoFillElemGrid( ref TileMap tileMap )
	{
		TileLayer layerElem 	= SodaUtil.getLayerByName("elem");
		TileLayer layerDir 		= SodaUtil.getLayerByName("dir");
		TileLayer layerMeta 	= SodaUtil.getLayerByName("meta");
		TileLayer layerNoInit	= SodaUtil.getLayerByName("noInit");
		
		for(int col = 0; col < (int)tileMap.MapSize.x; col++) {
			for(int row = 0; row < (int)tileMap.MapSize.y; row++) {
				int index = (int)(tileMap.MapSize.x*row + col);
				if( layerNoInit != null && layerNoInit.Tiles[index] != null ) {
					continue;
				}
				bool bFill = SodaUtil.isNeedFillGrid(row, col);
				if( !bFill ) {
					continue;
				}
				
				bool bCanMatch3;
				// Redraws until the new tile would not complete a match of three. Each rejected
				// tile is destroyed and its slot cleared before the next draw, and there is no cap
				// on the number of retries.
				do {
					string tagDir	= layerDir.Tiles[index].tag;
					string strTagRan;
					Tile tile		= SodaUtil.getRandomTile( out strTagRan );

					int elemIndex	= (int)(tileMap.MapSize.x*row + col);
					tile.m_nRow = row;
					tile.m_nCol	= col;
					tile.m_dirTag	= tagDir;
					//计算pos
					Vector2 position = SodaUtil.GetGridIndexPosInWorldSpace( new Vector2(col, row) );
					tile.gameObject.transform.position = position;
					layerElem.Tiles[elemIndex] = tile;
					
					bCanMatch3	= SwapCookieUtil.isCanMatch3( tile );
					if( bCanMatch3 == true ) 
					{
						Object.DestroyObject( tile.gameObject );
						layerElem.Tiles[elemIndex] = null;
					}
					
				} while(bCanMatch3==true);
			}
		}
	}

	/// <summary>
	/// Counts this map's target of one kind and merges it into the level totals. Every branch
	/// returns, so only the first flag set, in the order listed, is counted. It returns the running
	/// total for that kind, not the map's own count: 5 ice on map 0 and 3 on map 1 return 5 and
	/// then 8. It returns 0 when the level has no target info or no flag set.
	/// </summary>
	private int initTargetParams( ref TileMap tileMap, int nSubLevelIndex)
	{
		bool bContainsKey		= LevelTargetInfoLoader.getInstance().m_mapLevelTargetInfos.ContainsKey( m_nLevelID );
		if( bContainsKey )
		{
			LEVELTARGETINFO levelTargetInfo = LevelTargetInfoLoader.getInstance().m_mapLevelTargetInfos[ m_nLevelID ];

			if( levelTargetInfo.bNet )
			{
				TileLayer  layer = SodaUtil.getLayerByName( "net" );
				int nCount       = tileMap.getTargetNums( layer, "net" );    // net
				
				m_targetParams.nMaxNet	+= nCount;	
				TargetInfo  targetInfo		= new TargetInfo();
				// TargetInfo is a class (its fields are changed through the list indexer
				// elsewhere), so the entry found is the list's own object and the += below updates
				// it in place.
				bool  bExits    = isTargetInfoInList( "net", ref targetInfo );
				if( bExits )
				{
					targetInfo.targetCount	+= nCount;
				}
				else
				{	
					targetInfo.key	          = "net";
					targetInfo.targetImagePath    = "ui/icon/irontrap_target";
					targetInfo.targetCount        = nCount;
					targetInfo.collectCount    = 0;
					m_targetInfoList.Add( targetInfo );
				}

				return m_targetParams.nMaxNet;
			}
			else if( levelTargetInfo.bNetTerrain )
			{
				TileLayer  layer = SodaUtil.getLayerByName( "netTerrain" );
				int nCount       = tileMap.getTargetNums( layer, "netTerrain" );    // netTerrain
				
				m_targetParams.nMaxNetTerrain	+= nCount;	
				TargetInfo  targetInfo		= new TargetInfo();
				bool  bExits    = isTargetInfoInList( "netTerrain", ref targetInfo );
				if( bExits )
				{
					targetInfo.targetCount	+= nCount;
				}
				else
				{	
					targetInfo.key	          = "netTerrain";
					targetInfo.targetImagePath    = "ui/icon/bubblegum_target";
					targetInfo.targetCount        = nCount;
					targetInfo.collectCount    = 0;
					m_targetInfoList.Add( targetInfo );
				}
				
				return m_targetParams.nMaxNetTerrain;
			}
			else if( levelTargetInfo.bBear )
			{
				TileLayer  layer = SodaUtil.getLayerByName( "bear" );
				int nCount       = tileMap.getTargetNums( layer, "bear" );    // bear

				m_targetParams.nMaxBear	+= nCount;	
				TargetInfo  targetInfo		= new TargetInfo();
				bool  bExits    = isTargetInfoInList( "bear", ref targetInfo );
				if( bExits )
				{
					targetInfo.targetCount	+= nCount;
				}
				else
				{	
					targetInfo.key	          = "bear";
					targetInfo.targetImagePath    = "ui/icon/rabbit_target";
					targetInfo.targetCount        = nCount;
					targetInfo.collectCount    = 0;
					m_targetInfoList.Add( targetInfo );
				}

				return m_targetParams.nMaxBear;
			}
			else if( levelTargetInfo.bElemBear )
			{
				TileLayer  layer = SodaUtil.getLayerByName( "elemBear" );
				int nCount       = tileMap.getTargetNums( layer, "elemBear" );    // elemBear
				
				m_targetParams.nMaxElemBear	+= nCount;	
				TargetInfo  targetInfo		= new TargetInfo();
				bool  bExits    = isTargetInfoInList( "elemBear", ref targetInfo );
				if( bExits )
				{
					targetInfo.targetCount	+= nCount;
				}
				else
				{	
					targetInfo.key	          = "elemBear";
					targetInfo.targetImagePath    = "ui/icon/elembear_target";
					targetInfo.targetCount        = nCount;
					targetInfo.collectCount    = 0;
					m_targetInfoList.Add( targetInfo );
				}

				return m_targetParams.nMaxElemBear;
			}
			else if( levelTargetInfo.bBottle )
			{
				TileLayer  layer = SodaUtil.getLayerByName( "elem" );
				int nCount       = tileMap.getTargetNums( layer, "bottle" );    // bottle
				
				m_targetParams.nMaxBottle	+= nCount;	
				TargetInfo  targetInfo		= new TargetInfo();
				bool  bExits    = isTargetInfoInList( "bottle", ref targetInfo );
				if( bExits )
				{
					targetInfo.targetCount	+= nCount;
				}
				else
				{	
					targetInfo.key	          = "bottle";
					targetInfo.targetImagePath    = "ui/icon/bottle_target";
					targetInfo.targetCount        = nCount;
					targetInfo.collectCount    = 0;
					m_targetInfoList.Add( targetInfo );
				}
				
				return m_targetParams.nMaxBottle;
			}
			else if( levelTargetInfo.bCocBlack )
			{
				TileLayer  layer = SodaUtil.getLayerByName( "coc" );
				// Black and white coc share the coc layer and are told apart by the tag passed to
				// getTargetNums.
				int nCount       = tileMap.getTargetNums( layer, "blackcoc" );    // coc
				
				m_targetParams.nMaxCocBlack	+= nCount;	
				TargetInfo  targetInfo		= new TargetInfo();
				bool  bExits    = isTargetInfoInList( "blackcoc", ref targetInfo );
				if( bExits )
				{
					targetInfo.targetCount	+= nCount;
				}
				else
				{	
					targetInfo.key	          = "blackcoc";
					targetInfo.targetImagePath    = "ui/icon/blackcoc_target";
					targetInfo.targetCount        = nCount;
					targetInfo.collectCount    = 0;
					m_targetInfoList.Add( targetInfo );
				}
				
				return m_targetParams.nMaxCocBlack;
			}
			else if( levelTargetInfo.bCocWhite )
			{
				TileLayer  layer = SodaUtil.getLayerByName( "coc" );
				int nCount       = tileMap.getTargetNums( layer, "coc" );    // coc
				
				m_targetParams.nMaxCocWhite		+= nCount;	
				TargetInfo  targetInfo			= new TargetInfo();
				bool  bExits    = isTargetInfoInList( "coc", ref targetInfo );
				if( bExits )
				{
					targetInfo.targetCount	+= nCount;
				}
				else
				{	
					targetInfo.key	          = "coc";
					targetInfo.targetImagePath    = "ui/icon/whitecoc_target";
					targetInfo.targetCount        = nCount;
					targetInfo.collectCount    = 0;
					m_targetInfoList.Add( targetInfo );
				}
				
				return m_targetParams.nMaxCocWhite;
			}
			else if( levelTargetInfo.bIce )
			{
				TileLayer  layer = SodaUtil.getLayerByName( "ice" );
				int nCount       = tileMap.getTargetNums( layer, "ice" );    // ice
				
				m_targetParams.nMaxIce			+= nCount;	
				TargetInfo  targetInfo			= new TargetInfo();
				bool  bExits    = isTargetInfoInList( "ice", ref targetInfo );
				if( bExits )
				{
					targetInfo.targetCount	+= nCount;
				}
				else
				{	
					targetInfo.key	          = "ice";
					targetInfo.targetImagePath    = "ui/icon/ice_target";
					targetInfo.targetCount        = nCount;
					targetInfo.collectCount    = 0;
					m_targetInfoList.Add( targetInfo );
				}
				
				return m_targetParams.nMaxIce;
			}
			if( levelTargetInfo.bCookie )
			{
				TileLayer  layer = SodaUtil.getLayerByName( "cookie" );
				int nCount       = tileMap.getTargetNums( layer, "cookie" );    // cookie
				
				m_targetParams.nMaxCookie		+= nCount;	
				TargetInfo  targetInfo			= new TargetInfo();
				bool  bExits    = isTargetInfoInList( "cookie", ref targetInfo );
				if( bExits )
				{
					targetInfo.targetCount	+= nCount;
				}
				else
				{	
					targetInfo.key	          = "cookie";
					targetInfo.targetImagePath    = "ui/icon/box_target";
					targetInfo.targetCount        = nCount;
					targetInfo.collectCount    = 0;
					m_targetInfoList.Add( targetInfo );
				}
				
				return m_targetParams.nMaxCookie;
			}
			if( levelTargetInfo.bBalloon )
			{
				TileLayer  layer = SodaUtil.getLayerByName( "elem" );
				int nCount       = tileMap.getTargetNums( layer, "balloon" );    // balloon
				
				m_targetParams.nMaxBalloon		+= nCount;	
				TargetInfo  targetInfo			= new TargetInfo();
				bool  bExits    = isTargetInfoInList( "balloon", ref targetInfo );
				if( bExits )
				{
					targetInfo.targetCount	+= nCount;
				}
				else
				{	
					targetInfo.key	          = "balloon";
					targetInfo.targetImagePath    = "ui/icon/balloon_target";
					targetInfo.targetCount        = nCount;
					targetInfo.collectCount    = 0;
					m_targetInfoList.Add( targetInfo );
				}
				
				return m_targetParams.nMaxBalloon;
			}
			if( levelTargetInfo.bRainbowCake )
			{
				TileLayer  layer = SodaUtil.getLayerByName( "elem" );
				int nCount       = tileMap.getTargetNums( layer, "rainbowcake" );    // rainbowcake
				
				m_targetParams.nMaxRainbowCake	+= nCount;	
				TargetInfo  targetInfo			= new TargetInfo();
				bool  bExits    = isTargetInfoInList( "rainbowcake", ref targetInfo );
				if( bExits )
				{
					targetInfo.targetCount	+= nCount;
				}
				else
				{	
					targetInfo.key	          = "rainbowcake";
					targetInfo.targetImagePath    = "ui/icon/rainbowcake_target";
					targetInfo.targetCount        = nCount;
					targetInfo.collectCount    = 0;
					m_targetInfoList.Add( targetInfo );
				}
				
				return m_targetParams.nMaxRainbowCake;
			}
			if( levelTargetInfo.bBubble )
			{
				TileLayer  layer = SodaUtil.getLayerByName( "bubble" );
				int nCount       = tileMap.getTargetNums( layer, "bubble" );    // bubble
				
				m_targetParams.nMaxBubble		+= nCount;	
				TargetInfo  targetInfo			= new TargetInfo();
				bool  bExits    = isTargetInfoInList( "bubble", ref targetInfo );
				if( bExits )
				{
					targetInfo.targetCount	+= nCount;
				}
				else
				{	
					targetInfo.key	          = "bubble";
					targetInfo.targetImagePath    = "ui/icon/bubble_target";
					targetInfo.targetCount        = nCount;
					targetInfo.collectCount    = 0;
					m_targetInfoList.Add( targetInfo );
				}
				
				return m_targetParams.nMaxBubble;
			}
			else if( levelTargetInfo.bJam )
			{
				TileLayer  layer = SodaUtil.getLayerByName( "jam" );
				int nCount       = tileMap.getTargetNums( layer, "jam" );    // jam
				
				m_targetParams.nMaxJam		+= nCount;	
				TargetInfo  targetInfo		= new TargetInfo();
				bool  bExits    = isTargetInfoInList( "jam", ref targetInfo );
				if( bExits )
				{
					targetInfo.targetCount	+= nCount;
				}
				else
				{	
					targetInfo.key	          = "jam";
					targetInfo.targetImagePath    = "ui/icon/jam_target";
					targetInfo.targetCount        = nCount;
					targetInfo.collectCount    = 0;
					m_targetInfoList.Add( targetInfo );
				}
				
				return m_targetParams.nMaxJam;
			}
			else if( levelTargetInfo.bNut1 ) 
			{
				TileLayer  layer = SodaUtil.getLayerByName( "elem" );
				int nCount       = tileMap.getTargetNums( layer, "nut1" );    // nut
				
				m_targetParams.nMaxNut1	+= nCount;	
				TargetInfo  targetInfo		= new TargetInfo();
				bool  bExits    = isTargetInfoInList( "nut1", ref targetInfo );
				if( bExits )
				{
					targetInfo.targetCount	+= nCount;
				}
				else
				{	
					targetInfo.key	          = "nut1";
					targetInfo.targetImagePath    = "ui/icon/nut1_target";
					targetInfo.targetCount        = nCount;
					targetInfo.collectCount    = 0;
					m_targetInfoList.Add( targetInfo );
				}
				
				return m_targetParams.nMaxNut1;
			}
		}
		
		return 0;
	}
	
	// 检测当前subLevel 目标都已完成
	public bool isSubLevelTargetCompleted()
	{
		if( m_nTotalSubLevelNum < 2 )
		{
			return false;
		}
		
		TileLayer elemLayer		= SodaUtil.getLayerByName( "elem" );
		TileLayer metaLayer		= SodaUtil.getLayerByName( "meta" );
		TileLayer bearLayer		= SodaUtil.getLayerByName( "bear" );
		TileLayer jamLayer		= SodaUtil.getLayerByName( "jam" );

		bool bCheckJam			= LevelTargetInfoLoader.getInstance().isLevelTargetType( m_nLevelID, "jam" );
		bool bCheckNut1			= LevelTargetInfoLoader.getInstance().isLevelTargetType( m_nLevelID, "nut1" );
		
		int nLastIndex	= (int)( m_curTileMap.MapSize.x*m_curTileMap.MapSize.y-1 );
		for( int nn=0; nn<=nLastIndex; nn++)
		{
			Tile tileBear			= bearLayer.Tiles[nn];
			Tile tileElem			= elemLayer.Tiles[nn];
			
			if( bCheckNut1 && tileElem != null)
			{
				if( tileElem.m_strTag == "nut1" )
				{
					return false;
				}
			}
			
			if( bCheckJam )
			{
				Tile tileJam		= jamLayer.Tiles[nn];
				Tile tileMeta		= metaLayer.Tiles[nn];
				if( tileMeta == null  &&   tileJam == null )
				{
					return false;
				}
			}
			
			if( tileBear != null )
			{
				return false;
			}
		}
		
		return true;
	}
	/// <summary>
	/// Linear search by key. On a match, info is set to the list's own entry and true is returned;
	/// otherwise info keeps the caller's value.
	/// </summary>
	private bool isTargetInfoInList( string strTargetKey, ref TargetInfo info)
	{

		int nCount	= m_targetInfoList.Count;
		for( int ii=0; ii<nCount; ii++ )
		{
			if( m_targetInfoList[ii].key == strTargetKey )
			{
				info	= m_targetInfoList[ii];
				return true;
			}
		}

		return false;
	}

	// level 过关检查
	public bool isTargetFinished()
	{
		if( m_targetParams.nMaxBear > 0 )
		{
			if( m_targetParams.nBear < m_targetParams.nMaxBear ) return false;
		}
		
		if( m_targetParams.nMaxBottle > 0)
		{
			if( m_targetParams.nBottle < m_targetParams.nMaxBottle ) return false;
		}
		
		if( m_targetParams.nMaxCocBlack > 0 )
		{
			if( m_targetParams.nCocBlack < m_targetParams.nMaxCocBlack ) return false;
		}
		
		if( m_targetParams.nMaxCocWhite > 0 )
		{
			if( m_targetParams.nCocWhite < m_targetParams.nMaxCocWhite ) return false;
		}
		
		if( m_targetParams.nMaxElemBear > 0 )
		{
			if( m_targetParams.nElemBear < m_targetParams.nMaxElemBear ) return false;
		}
		
		if( m_targetParams.nMaxIce > 0 )
		{
			if( m_targetParams.nIce < m_targetParams.nMaxIce ) return false;
		}
		
		if( m_targetParams.nMaxNet > 0 )
		{
			if( m_targetParams.nNet < m_targetParams.nMaxNet ) return false;
		}
		
		if( m_targetParams.nMaxNetTerrain > 0 )
		{
			if( m_targetParams.nNetTerrain < m_targetParams.nMaxNetTerrain ) return false;
		}
		
		if( m_targetParams.nMaxNut1 > 0 )
		{
			if( m_targetParams.nNut1 < m_targetParams.nMaxNut1 ) return false;
		}

		if( m_targetParams.nMaxCookie > 0 )
		{
			if( m_targetParams.nCookie < m_targetParams.nMaxCookie ) return false;
		}

		if( m_targetParams.nMaxJam > 0 )
		{
			if( m_targetParams.nJam < m_targetParams.nMaxJam ) return false;
		}

		return true;
	}

	// new level target
	public void setCurCollectTargetNum( string strKey, int num, int max )
	{

	}
	/// <summary>
	/// Maps the tile tag to a target key and adds both offsets to the first entry with that key. A
	/// positive maxOffset raises the goal; a key with no entry changes nothing.
	/// </summary>
	public void addCollectTargetNum( string strTileTag, int collectOffset, int maxOffset )
	{
		string key	= LevelTargetInfoLoader.getInstance().getTargetKeyByTag( strTileTag );

		int nCount	= m_targetInfoList.Count;
		for( int ii=0; ii<nCount; ii++ )
		{
			if( m_targetInfoList[ii].key == key )
			{
				m_targetInfoList[ii].collectCount	+= collectOffset;
				m_targetInfoList[ii].targetCount	+= maxOffset;
				break;
			}
		}
	}

	// 检查这一wrold 所有目标是否完成
	public bool isLevelTargetFinished()
	{
		List<string>	listTargetKeys	= LevelTargetInfoLoader.getInstance().getTargetKeysByLevelID( instance.m_nLevelID );
		int		nKeyCount	= listTargetKeys.Count;
		for( int jj=0; jj<nKeyCount; jj++ )
		{
			string	strKey	= listTargetKeys[ jj ];
			int nCount	= m_targetInfoList.Count;
			for( int ii=0; ii<nCount; ii++ )
			{
				if( m_targetInfoList[ii].key != strKey )
				{
					continue;
				}
				if( m_targetInfoList[ii].collectCount < m_targetInfoList[ii].targetCount )
				{
					return false;
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Remaining amount for the first entry with the key, e.g. target 10 with 7 collected gives 3.
	/// Returns 0 when no entry matches.
	/// </summary>
	public int getRestTargetNum( string strkey )
	{
		int nRest	= 0;

		int nCount	= m_targetInfoList.Count;
		for( int ii=0; ii<nCount; ii++ )
		{
			string key	= m_targetInfoList[ii].key;
			if( key == strkey )
			{
				nRest	= m_targetInfoList[ii].targetCount - m_targetInfoList[ii].collectCount;
				break;
			}
		}

		return nRest;
	}

	/// <summary>
	/// False when the tag is not a target type of this level or its entry is already complete. True
	/// when the entry is still open or when no entry exists for its key.
	/// </summary>
	public bool isTargetType( string strTag )
	{
		bool	bExits		= LevelTargetInfoLoader.getInstance().isLevelTargetType( instance.m_nLevelID, strTag );
		if( !bExits )
		{
			return false;
		}

		string	key	= LevelTargetInfoLoader.getInstance().getTargetKeyByTag( strTag );

		int nCount	= m_targetInfoList.Count;
		for( int ii=0; ii<nCount; ii++ )
		{
			string strKey	= m_targetInfoList[ii].key;
			if( strKey == key)
			{
				int	nCollect	= m_targetInfoList[ii].collectCount;
				int nMax		= m_targetInfoList[ii].targetCount;
				if( nCollect >= nMax )
				{
					return false;
				}
				return true;
			}
		}

		return true;
	}


	/// ---------- TileSetManager -------
	private void LoadTileSetManager( )
	{
		// Loads the TileSets asset from Resources and clears its deleted textures; Start calls
		// this before any level data is parsed.
		m_tileSetManager 	= Resources.Load ("TileSets", typeof(TileSetManager)) as TileSetManager;
		m_tileSetManager.ClearDeletedTextures();
	}
}
