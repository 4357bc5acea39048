using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SODA;

/// <summary>
/// One map of the level ("Tile Map", "Tile Map1" ... under the level's object): its size, its layers by
/// name, its flows (the dir tiles of each dir tag, in falling order) and the state of play on it. The
/// SodaUtil and SwapCookieUtil rules act on the map registered with SodaUtil.InitTileMapInstance.
/// </summary>
public class TileMap : MonoBehaviour {

	public Vector2				MapSize		= new Vector2(9, 9);
	public Vector2				TileSize	= new Vector2(1, 1);
	public List<TileLayer>		TileLayers	= new List<TileLayer>();

	public Dictionary<string, TileLayer>	m_dictTileLayers	= new Dictionary<string, TileLayer>();
	public Dictionary<string, List<Tile>>	m_dictTilesDir		= new Dictionary<string, List<Tile>>();

	public int		m_nSubLevelIndex	= 0;

	// big board
	public bool		m_bBigBoardFlag			= false;
	public int		m_nTotalMapWidth		= 0;
	public int		m_nTotalMapHeight		= 0;
	public int		m_nCurSubBoardIndex		= 0;
	public List<subBoardInfo>	m_listSubBoardInfos	= new List<subBoardInfo>();
	public Grid		m_gridSubBoardStart		= new Grid(0, 0);	// first row and column of the 9-row window of a board with no sub-boards
	public bool		m_bBigBoardMovingFlag	= false;
	public Tile		m_followNutTile			= null;

	public int		m_nCurLevelNut1		= 0;		// nut1 on the map
	public int		m_nCurLevelNut2		= 0;
	public bool		m_bSodaLevel		= false;

	// guides
	public bool		m_bGuidTime			= false;
	public bool		m_bGuid2Time		= false;
	public int		m_nCurGuid2Index	= 0;

	// play
	public enumGameStatus	m_enumGameStatus	= enumGameStatus.STATUS_NULL;
	public bool		m_bGridStableFlag		= true;
	public float	m_fStableTime			= 0f;
	public int		m_nAutoMatchNum			= 0;
	public bool		m_bUseFishPropTime		= false;
	public bool		m_bCheckUseProp5		= false;
	public List<Tile>	m_listActiveProp5s	= new List<Tile>();
	public bool		m_bSwapProp5AndBaseElem	= false;
	public bool		m_bSwapProp5AndPropFish	= false;
	public bool		m_bTwoProp5Time			= false;
	public bool		m_bSwapJamProp5			= false;
	public bool		m_bRemoveNetTerrainFlag	= false;	// net terrain was hit this turn, so it does not grow
	public bool		m_bDelBlackCocFlag		= false;	// likewise black coc
	public bool		m_bDelWhiteCocFlag		= false;	// likewise white coc
	public bool		m_bAutoRowProp			= false;
	public bool		m_bUseAutoPropFinished	= false;
	public List<Across>		m_acrossVector	= new List<Across>();
	public List<WHEELINFO>	m_wheels		= new List<WHEELINFO>();
	public List<BEARINFO>	m_bears			= new List<BEARINFO>();

	private bool	m_bRunMapFlag	= false;
	private bool	m_bCanDropNewElemFlag	= false;
	private bool	m_bPlayerMoveFlag		= false;	// a move was made: its turn ends when the board is still
	private bool	m_bCheckStateFlag		= false;	// the board moved: the level's state is looked at when it is still

	// the press of the pointer on the board
	private bool	m_bTouchDown	= false;
	private int		m_nTouchKey		= -1;		// the cell pressed, -1 off the board
	private bool	m_bTouchMoved	= false;	// the press has left its cell: a swap was tried

	private const float	STABLE_TIME	= 0.5f;		// seconds the board is still before its turn ends
	private const float	OPERATE_GUIDE_TIME	= 10f;	// seconds without a move before the operate guide shows

	// the tag ending of a special of a colour ("elem3_4H")
	private static readonly Dictionary<enumPROPTYPE, string>	PROP_TAG_SUFFIXES	= new Dictionary<enumPROPTYPE, string>() {
		{ enumPROPTYPE.PropType_FISH, "_fish" },
		{ enumPROPTYPE.PropType_4V, "_4V" },
		{ enumPROPTYPE.PropType_4H, "_4H" },
		{ enumPROPTYPE.PropType_T, "_T" },
	};

	// the covers over (or under) an element, and the element bears, that removeNonBaseElemTile takes off
	private static readonly string[]	COVER_LAYERS	= { "net", "netTerrain", "trans", "cookie", "coc", "ice", "bubble", "elemBear" };

	private const float	BIG_SCALE	= 1.08f;

	public static TileMap GetInstance()
	{
		return SodaUtil.m_tileMapInstance;
	}

	// ---- the playing window: start inclusive, end exclusive ----
	// A big board plays one 9x9 sub-board at a time (or, with no sub-boards, 9 rows from
	// m_gridSubBoardStart); until the map is readied for play (initTileMap) the window is the whole
	// board, so that all of it is filled with no match.

	private bool isSubBoardWindow()
	{
		return m_bBigBoardFlag && m_bRunMapFlag;
	}

	public int getSubBoardStartX()
	{
		if( !isSubBoardWindow() )
		{
			return 0;
		}
		if( m_listSubBoardInfos.Count > 0 )
		{
			return m_listSubBoardInfos[ m_nCurSubBoardIndex ].m_nStartx;
		}
		return m_gridSubBoardStart.nCol;
	}

	public int getSubBoardStartY()
	{
		if( !isSubBoardWindow() )
		{
			return 0;
		}
		if( m_listSubBoardInfos.Count > 0 )
		{
			return m_listSubBoardInfos[ m_nCurSubBoardIndex ].m_nStarty;
		}
		return m_gridSubBoardStart.nRow;
	}

	public int getSubBoardEndX()
	{
		if( !isSubBoardWindow() )
		{
			return (int)MapSize.x;
		}
		if( m_listSubBoardInfos.Count > 0 )
		{
			subBoardInfo subInfo	= m_listSubBoardInfos[ m_nCurSubBoardIndex ];
			return subInfo.m_nStartx + subInfo.m_nWidth;
		}
		return System.Math.Min( m_gridSubBoardStart.nCol + 9, (int)MapSize.x );
	}

	public int getSubBoardEndY()
	{
		if( !isSubBoardWindow() )
		{
			return (int)MapSize.y;
		}
		if( m_listSubBoardInfos.Count > 0 )
		{
			subBoardInfo subInfo	= m_listSubBoardInfos[ m_nCurSubBoardIndex ];
			return subInfo.m_nStarty + subInfo.m_nHeight;
		}
		return System.Math.Min( m_gridSubBoardStart.nRow + 9, (int)MapSize.y );
	}

	/// <summary>
	/// The keys of the cell's four neighbours (left, right, below, above) inside the window; -1 for none.
	/// </summary>
	public int[] getNeighbourKeys( int nKey )
	{
		int nRow	= nKey / (int)MapSize.x;
		int nCol	= nKey % (int)MapSize.x;
		int[] keys	= new int[4] { -1, -1, -1, -1 };
		if( nCol > getSubBoardStartX() )
		{
			keys[0]	= nKey - 1;
		}
		if( nCol < getSubBoardEndX() - 1 )
		{
			keys[1]	= nKey + 1;
		}
		if( nRow > getSubBoardStartY() )
		{
			keys[2]	= nKey - (int)MapSize.x;
		}
		if( nRow < getSubBoardEndY() - 1 )
		{
			keys[3]	= nKey + (int)MapSize.x;
		}
		return keys;
	}

	// ---- set up ----

	/// <summary>
	/// One rabbit per tile of the "bear" layer. Its tag gives its size, "bear" + width + "x" + height
	/// ("bear1x2"), and the tile sits on its bottom left cell.
	/// </summary>
	public void initBears()
	{
		m_bears.Clear();
		if( !m_dictTileLayers.ContainsKey("bear") )
		{
			return;
		}
		TileLayer bearLayer	= m_dictTileLayers["bear"];
		for( int ii=0; ii<bearLayer.Tiles.Length; ii++ )
		{
			Tile tile	= bearLayer.Tiles[ii];
			if( tile == null )
			{
				continue;
			}
			string[] size	= tile.m_strTag.Substring(4).Split('x');
			BEARINFO bear	= new BEARINFO();
			bear.bFindFlag	= false;
			bear.useGrids	= new List<Grid>();
			for( int row=0; row<int.Parse( size[1] ); row++ )
			{
				for( int col=0; col<int.Parse( size[0] ); col++ )
				{
					bear.useGrids.Add( new Grid( tile.m_nRow + row, tile.m_nCol + col ) );
				}
			}
			m_bears.Add( bear );
		}
	}

	/// <summary>
	/// Readies the map for play: its wheels (a tile of the "wheel" layer on the bottom left cell of each
	/// 2x2 square) and a fresh play state.
	/// </summary>
	public void initTileMap()
	{
		m_bRunMapFlag	= true;
		m_wheels.Clear();
		if( m_dictTileLayers.ContainsKey("wheel") )
		{
			TileLayer wheelLayer	= m_dictTileLayers["wheel"];
			for( int ii=0; ii<wheelLayer.Tiles.Length; ii++ )
			{
				Tile tile	= wheelLayer.Tiles[ii];
				if( tile == null )
				{
					continue;
				}
				WHEELINFO wheel	= new WHEELINFO();
				wheel.useGrids.Add( new Grid( tile.m_nRow, tile.m_nCol ) );
				wheel.useGrids.Add( new Grid( tile.m_nRow, tile.m_nCol+1 ) );
				wheel.useGrids.Add( new Grid( tile.m_nRow+1, tile.m_nCol ) );
				wheel.useGrids.Add( new Grid( tile.m_nRow+1, tile.m_nCol+1 ) );
				m_wheels.Add( wheel );
			}
		}

		m_bGridStableFlag		= true;
		m_fStableTime			= 0f;
		m_nAutoMatchNum			= 0;
		m_bUseFishPropTime		= false;
		m_bCheckUseProp5		= false;
		m_listActiveProp5s.Clear();
		m_acrossVector.Clear();
		m_bAutoRowProp			= false;
		m_bUseAutoPropFinished	= false;
		m_bPlayerMoveFlag		= false;
		m_bCheckStateFlag		= true;
	}

	// Every level refills its flows: the map drops new elements from when it is set to run.
	public void initLevelCanDropNewElemFlag()
	{
		m_bCanDropNewElemFlag	= true;
	}

	/// <summary>
	/// The board's background: a cell under each cell that is not meta, drawn by which of its four
	/// neighbours are cells too (m_cellMapSprites[left 1 + right 2 + below 4 + above 8]).
	/// </summary>
	public void InitMetaCellMap()
	{
		GameObject cellMapObj	= new GameObject("cellMap");
		cellMapObj.transform.SetParent( transform );
		cellMapObj.transform.position	= transform.position;

		Sprite[] cellSprites	= LevelDataMapUtil.instance.m_cellMapSprites;
		for( int row=0; row<MapSize.y; row++ )
		{
			for( int col=0; col<MapSize.x; col++ )
			{
				if( !isCellGrid( row, col ) )
				{
					continue;
				}
				int nMask	= 0;
				nMask	+= isCellGrid( row, col-1 ) ? 1 : 0;
				nMask	+= isCellGrid( row, col+1 ) ? 2 : 0;
				nMask	+= isCellGrid( row-1, col ) ? 4 : 0;
				nMask	+= isCellGrid( row+1, col ) ? 8 : 0;

				GameObject cell	= new GameObject( "Cell_" + col + "_" + row );
				cell.transform.SetParent( cellMapObj.transform );
				cell.transform.position	= SodaUtil.GetGridIndexPosInWorldSpace( new Vector2(col, row) );
				SpriteRenderer renderer	= cell.AddComponent<SpriteRenderer>();
				renderer.sprite				= cellSprites[ nMask ];
				renderer.sortingLayerName	= "meta";
				renderer.material			= LevelDataMapUtil.instance.m_customCellMapMaskMaterial;
			}
		}
	}

	private bool isCellGrid( int nRow, int nCol )
	{
		if( nRow < 0 || nCol < 0 || nRow >= MapSize.y || nCol >= MapSize.x )
		{
			return false;
		}
		return !SodaUtil.isMetaGrid( nRow, nCol );
	}

	// A big board shows the cells of the sub-board being played.
	public void InitBigBoardCellMap()
	{
		Transform cellMap	= transform.Find("cellMap");
		foreach( Transform cell in cellMap )
		{
			string[] parts	= cell.name.Split('_');
			int nCol	= int.Parse( parts[1] );
			int nRow	= int.Parse( parts[2] );
			bool bShow	= nCol >= getSubBoardStartX() && nCol < getSubBoardEndX() && nRow >= getSubBoardStartY() && nRow < getSubBoardEndY();
			cell.gameObject.SetActive( bShow );
		}
	}

	// The jam the level starts with shows; the other jam tiles show as jam spreads.
	public void InitJamLayerGridInfo()
	{
		TileLayer jamLayer	= SodaUtil.getLayerByName("jam");
		if( jamLayer == null )
		{
			return;
		}
		for( int ii=0; ii<jamLayer.Tiles.Length; ii++ )
		{
			if( jamLayer.Tiles[ii] != null )
			{
				jamLayer.Tiles[ii].gameObject.SetActive( true );
			}
		}
	}

	// The meta and dir layers only shape the board; their tiles are not drawn.
	public void hideMetaAndDirLayer()
	{
		hideLayer( SodaUtil.getLayerByName("meta") );
		hideLayer( SodaUtil.getLayerByName("dir") );
	}

	private void hideLayer( TileLayer layer )
	{
		for( int ii=0; ii<layer.Tiles.Length; ii++ )
		{
			if( layer.Tiles[ii] != null )
			{
				layer.Tiles[ii].gameObject.SetActive( false );
			}
		}
	}

	/// <summary>
	/// The goal's count on this map, on the layer that holds it: its tiles whose tag counts for the key.
	/// For jam it is the cells still without jam, as the goal is to cover the board.
	/// </summary>
	public int getTargetNums( TileLayer layer, string strKey )
	{
		if( layer == null )
		{
			return 0;
		}
		int nCount	= 0;
		for( int ii=0; ii<layer.Tiles.Length; ii++ )
		{
			Tile tile	= layer.Tiles[ii];
			if( strKey == "jam" )
			{
				if( tile == null && isCellGrid( ii / (int)MapSize.x, ii % (int)MapSize.x ) )
				{
					nCount++;
				}
				continue;
			}
			if( tile != null && LevelTargetInfoLoader.getInstance().getTargetKeyByTag( tile.m_strTag ) == strKey )
			{
				nCount++;
			}
		}
		return nCount;
	}

	public int getCurLevelNuts( string strNutTag )
	{
		if( strNutTag == "nut1" )
		{
			return m_nCurLevelNut1;
		}
		return m_nCurLevelNut2;
	}

	public void addCurLevelNuts( string strNutTag )
	{
		if( strNutTag == "nut1" )
		{
			m_nCurLevelNut1++;
		}
		else
		{
			m_nCurLevelNut2++;
		}
	}

	// ---- start of play ----

	// The goals' preview, then play.
	public void delayShowPreviewTarget( float fDelay )
	{
		StartCoroutine( showPreviewTarget( fDelay ) );
	}

	private IEnumerator showPreviewTarget( float fDelay )
	{
		yield return new WaitForSeconds( fDelay );
		LevelDataMapUtil.instance.m_GameSceneUI.ShowTargetPreview();
		m_enumGameStatus	= enumGameStatus.STATUS_RUNNING;
	}

	// The level's walk-through; it clears m_bGuidTime when closed.
	public void delayShowGuideInfo( float fDelay )
	{
		StartCoroutine( showGuideInfo( fDelay ) );
	}

	private IEnumerator showGuideInfo( float fDelay )
	{
		yield return new WaitForSeconds( fDelay );
		GuidInfoPanelScript.CreateAndShow( LevelDataMapUtil.instance.m_GameSceneUI.transform );
	}

	// ---- play ----

	// The score bar is full at the third star's score, so each star lights at its own score.
	public void addScore( int nScore )
	{
		LevelDataMapUtil levelMap	= LevelDataMapUtil.instance;
		levelMap.m_nTotalScore	+= nScore;
		LEVELDROPPARAM levelDropParam	= LevelDropParamLoader.getInstance().getDropParamByLevelID( levelMap.m_nLevelID );
		levelMap.m_GameSceneUI.SetProgress( levelMap.m_nTotalScore / (float)levelDropParam.nStarScores[2] );
	}

	// The plain elements (elem1 to elem7, no special) the player can move, in the window.
	public void getAllBasicTiles( ref List<Tile> tiles )
	{
		TileLayer elemLayer	= SodaUtil.getLayerByName("elem");
		for( int row=getSubBoardStartY(); row<getSubBoardEndY(); row++ )
		{
			for( int col=getSubBoardStartX(); col<getSubBoardEndX(); col++ )
			{
				int nKey	= (int)( MapSize.x*row + col );
				if( isBaseElem( nKey ) && elemLayer.Tiles[nKey].isCanMove() )
				{
					tiles.Add( elemLayer.Tiles[nKey] );
				}
			}
		}
	}

	public bool isBaseElem( int nKey )
	{
		Tile tile	= SodaUtil.getLayerByName("elem").Tiles[nKey];
		return tile != null && tile.m_strTag.Length == 5 && tile.m_strTag.StartsWith("elem") && char.IsDigit( tile.m_strTag[4] );
	}

	public void delaySetElemStableFlag( float fDelay, Tile tile )
	{
		StartCoroutine( setElemStableFlag( fDelay, tile ) );
	}

	private IEnumerator setElemStableFlag( float fDelay, Tile tile )
	{
		yield return new WaitForSeconds( fDelay );
		if( tile != null )
		{
			tile.m_bStableFlag	= true;
		}
	}

	public void delayUseProp5( Tile propTile, Tile targetTile, float fDelay )
	{
		StartCoroutine( useProp5( propTile, targetTile, fDelay ) );
	}

	private IEnumerator useProp5( Tile propTile, Tile targetTile, float fDelay )
	{
		yield return new WaitForSeconds( fDelay );
		SodaUtil.InitTileMapInstance( this );
		SodaUtil.useProp5( propTile, targetTile );
	}

	// The chain is copied: a ref list cannot wait.
	public void delayDealElem7Prop( ref List<Tile> chain, enumPROPTYPE enumPropType, float fDelay )
	{
		StartCoroutine( dealElem7Prop( new List<Tile>( chain ), enumPropType, fDelay ) );
	}

	private IEnumerator dealElem7Prop( List<Tile> chain, enumPROPTYPE enumPropType, float fDelay )
	{
		yield return new WaitForSeconds( fDelay );
		SodaUtil.InitTileMapInstance( this );
		SwapCookieUtil.dealElem7Prop( ref chain, enumPropType );
	}

	public void handleMovesToPropTimer( float fDelay, List<Tile> allBasicTiles, List<int> randomIndexs, int nIndex )
	{
		StartCoroutine( movesToProp( fDelay, allBasicTiles, randomIndexs, nIndex ) );
	}

	private IEnumerator movesToProp( float fDelay, List<Tile> allBasicTiles, List<int> randomIndexs, int nIndex )
	{
		yield return new WaitForSeconds( fDelay );
		SodaUtil.InitTileMapInstance( this );
		SodaUtil.handleMovesToProp( allBasicTiles, randomIndexs, nIndex );
	}

	public void handleProp55Timer( float fDelay, int nRadius, int nX0, int nY0 )
	{
		StartCoroutine( prop55( fDelay, nRadius, nX0, nY0 ) );
	}

	private IEnumerator prop55( float fDelay, int nRadius, int nX0, int nY0 )
	{
		yield return new WaitForSeconds( fDelay );
		SodaUtil.InitTileMapInstance( this );
		SwapCookieUtil.handleCircleRemoveElem( nRadius, nX0, nY0 );
	}

	/// <summary>
	/// obj is { tile, its point at the centre, its new cell's point }: after the delay the shuffled tile
	/// flies from the centre to its new cell.
	/// </summary>
	public void delayShuffle( object obj, float fDelay )
	{
		StartCoroutine( shuffle( obj, fDelay ) );
	}

	private IEnumerator shuffle( object obj, float fDelay )
	{
		yield return new WaitForSeconds( fDelay );
		object[] array	= obj as object[];
		Tile tile		= array[0] as Tile;
		TILEPOINT desPoint	= array[2] as TILEPOINT;
		if( tile != null )
		{
			float fTime	= SodaUtil.getShuffleTime2( Vector3.Distance( tile.transform.position, desPoint.pos ) );
			LTDescr lt	= LeanTween.move( tile.gameObject, desPoint.pos, fTime ).setEase( LeanTweenType.easeInQuad );
			lt.setOnComplete( SodaUtil.resetSuffleTileFlag ).setOnCompleteParam( tile.gameObject );
		}
	}

	// obj is { tile, its final point }: a wheel's element lands in its cell at its own size again.
	public void delayResetScale( object obj )
	{
		object[] array	= obj as object[];
		Tile tile		= array[0] as Tile;
		TILEPOINT point	= array[1] as TILEPOINT;
		if( tile == null )
		{
			return;
		}
		tile.transform.position		= point.pos;
		tile.transform.localScale	= tile.transform.localScale / BIG_SCALE;
		tile.m_bStableFlag	= true;
	}

	// ---- the game loop ----

	/// <summary>
	/// The current map plays: marked tiles go, colour bombs and bolts finish, tiles fall and new ones fall
	/// in, cascades are found. When the board has been still a while the turn ends and the level's state
	/// is looked at; then the player may move. Nothing runs during the preview, a sub-level's slide, a big
	/// board's pan or an open guide.
	/// </summary>
	void Update()
	{
		LevelDataMapUtil levelMap	= LevelDataMapUtil.instance;
		if( levelMap == null || levelMap.m_curTileMap != this )
		{
			return;
		}
		if( levelMap.m_bPreviewMultiMapFlag || levelMap.m_bSwitchSubLevelFlag || m_bBigBoardMovingFlag || m_bGuidTime
			|| m_enumGameStatus == enumGameStatus.STATUS_NULL )
		{
			return;
		}
		SodaUtil.InitTileMapInstance( this );
		if( m_enumGameStatus == enumGameStatus.STATUS_RUNNING )
		{
			levelMap.m_fPlayingTime	+= Time.deltaTime;
		}

		removeNeedRemoveTiles();
		removeNutsOut();
		findBears();
		updateProp5();
		SodaUtil.dropOldElement_newFunc();
		if( m_bCanDropNewElemFlag )
		{
			SodaUtil.dropNewElement_newFunc();
			SodaUtil.sodaNewElement();
		}
		if( !isElemGathering() )
		{
			SwapCookieUtil.CheckAutoMatch();
		}

		m_bGridStableFlag	= isGridStable();
		if( !m_bGridStableFlag )
		{
			m_fStableTime		= 0f;
			m_bCheckStateFlag	= true;
			resetTouch();
			return;
		}
		m_fStableTime		+= Time.deltaTime;
		m_bCheckUseProp5	= false;
		if( fireSecondBombs() )
		{
			resetTouch();
			return;
		}

		if( m_enumGameStatus == enumGameStatus.STATUS_PASS )
		{
			updatePass();
			return;
		}
		if( m_fStableTime <= STABLE_TIME )
		{
			resetTouch();
			return;
		}
		if( m_bCheckStateFlag )
		{
			m_bCheckStateFlag	= false;
			checkLevelState();
			resetTouch();
			return;
		}
		if( m_enumGameStatus != enumGameStatus.STATUS_RUNNING || levelMap.m_nCurMoves <= 0 )
		{
			resetTouch();
			return;
		}
		SodaUtil.BubbleElemBearRandomAni();
		SodaUtil.randomElemNormalIdleAni( "elem" );
		SodaUtil.gingerManRandomBlink();
		showGuide2Step();
		showOperateGuide();
		updateInput();
	}

	// On a level with no walk-through, a player who has not moved for a while is shown how, once a level.
	private void showOperateGuide()
	{
		LevelDataMapUtil levelMap	= LevelDataMapUtil.instance;
		if( m_fStableTime < OPERATE_GUIDE_TIME || levelMap.m_nOperateGuidNum > 0
			|| Util.isNeedGuideInfo( RamData.level ) || Util.getGuide2Count( RamData.level ) > 0 )
		{
			return;
		}
		levelMap.m_nOperateGuidNum++;
		GuidInfoPanelScript.CreateAndShow( levelMap.m_GameSceneUI.transform, true );
	}

	// A level's guide steps show one after the other, each once the board is still after the last one closed;
	// the player's move closes a step.
	private void showGuide2Step()
	{
		if( m_bGuid2Time || m_nCurGuid2Index >= Util.getGuide2Count( RamData.level ) )
		{
			return;
		}
		GuidInfo2PanelScript.CreateAndShow( LevelDataMapUtil.instance.m_GameSceneUI.transform, m_nCurGuid2Index+1 );
		LevelDataMapUtil.instance.initGuideMaskLayer( m_nCurGuid2Index );
	}

	// Pieces of a chain fly into the special it earned: until they are gone they are no match of the special's.
	private bool isElemGathering()
	{
		TileLayer elemLayer	= SodaUtil.getLayerByName("elem");
		for( int ii=0; ii<elemLayer.Tiles.Length; ii++ )
		{
			if( elemLayer.Tiles[ii] != null && !elemLayer.Tiles[ii].m_bMovePropElemComplete )
			{
				return true;
			}
		}
		return false;
	}

	// All still: no element moving, marked, gathering or waiting for a bolt, no cover marked, no bee, ring
	// of two colour bombs or hit colour bomb pending.
	private bool isGridStable()
	{
		if( m_bUseFishPropTime || m_bTwoProp5Time || m_listActiveProp5s.Count > 0 )
		{
			return false;
		}
		TileLayer elemLayer	= SodaUtil.getLayerByName("elem");
		for( int ii=0; ii<elemLayer.Tiles.Length; ii++ )
		{
			Tile tile	= elemLayer.Tiles[ii];
			if( tile == null )
			{
				continue;
			}
			if( !tile.m_bStableFlag || tile.m_dropPath.Count > 0 || tile.m_bIsNeedRemove || !tile.m_bMovePropElemComplete
				|| tile.m_bUsedProp5Flag || tile.m_useProp5ReplaceProp != null )
			{
				return false;
			}
		}
		for( int nn=0; nn<COVER_LAYERS.Length; nn++ )
		{
			TileLayer layer	= SodaUtil.getLayerByName( COVER_LAYERS[nn] );
			for( int ii=0; ii<layer.Tiles.Length; ii++ )
			{
				if( layer.Tiles[ii] != null && layer.Tiles[ii].m_bIsNeedRemove )
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Marked elements go once they are still: a special fires first, and a T bomb stays as a 2T for its
	/// second blast (one that has fired already, m_bPlayDelElemEffect cleared, does not fire again).
	/// Marked covers go at once.
	/// </summary>
	private void removeNeedRemoveTiles()
	{
		TileLayer elemLayer	= SodaUtil.getLayerByName("elem");
		for( int ii=0; ii<elemLayer.Tiles.Length; ii++ )
		{
			Tile tile	= elemLayer.Tiles[ii];
			if( tile == null || !tile.m_bIsNeedRemove || !tile.m_bStableFlag || !tile.m_bMovePropElemComplete )
			{
				continue;
			}
			if( tile.m_enumPropType == enumPROPTYPE.PropType_T )
			{
				if( tile.m_bPlayDelElemEffect )
				{
					SodaUtil.useProp( tile );
				}
				tile.m_enumPropType	= enumPROPTYPE.PropType_2T;
				tile.m_bIsNeedRemove	= false;
				continue;
			}
			if( tile.m_enumPropType != enumPROPTYPE.PropType_NULL )
			{
				SodaUtil.useProp( tile );
				// a colour bomb goes when its bolts are done
				if( !tile.m_bStableFlag )
				{
					continue;
				}
			}
			removeTile( tile.gameObject );
		}

		for( int nn=0; nn<COVER_LAYERS.Length; nn++ )
		{
			TileLayer layer	= SodaUtil.getLayerByName( COVER_LAYERS[nn] );
			for( int ii=0; ii<layer.Tiles.Length; ii++ )
			{
				Tile tile	= layer.Tiles[ii];
				if( tile != null && tile.m_bIsNeedRemove )
				{
					removeNonBaseElemTile( ref tile );
				}
			}
		}
	}

	/// <summary>
	/// An element goes from the board: it scores, counts for its goal, a bottle raises the soda, and the
	/// special its chain earned (m_enumRewardPropType) takes its cell.
	/// </summary>
	public void removeTile( GameObject go )
	{
		if( go == null )
		{
			return;
		}
		Tile tile	= go.GetComponent<Tile>();
		if( tile == null || tile.m_bHasRemoved )
		{
			return;
		}
		tile.m_bHasRemoved	= true;
		int nKey	= (int)( MapSize.x*tile.m_nRow + tile.m_nCol );
		TileLayer elemLayer	= SodaUtil.getLayerByName("elem");
		if( elemLayer.Tiles[nKey] == tile )
		{
			elemLayer.Tiles[nKey]	= null;
		}
		addScore( SodaUtil.getScore( tile.m_strTag ) );
		collectTarget( tile.m_strTag );
		if( tile.isBottleElem() )
		{
			tile.m_bRiseWaterFlag	= true;
			SodaUtil.useSodaBottle( tile );
		}
		if( tile.m_enumRewardPropType != enumPROPTYPE.PropType_NULL )
		{
			createRewardProp( tile, nKey );
		}
		Destroy( go );
	}

	// The special a chain earned, of the chain's colour (a colour bomb has none), in the cell of the tile
	// that carried it.
	private void createRewardProp( Tile tile, int nKey )
	{
		string strTag	= "elem_5";
		if( tile.m_enumRewardPropType != enumPROPTYPE.PropType_5 )
		{
			strTag	= tile.m_strSamekindSubTag + PROP_TAG_SUFFIXES[ tile.m_enumRewardPropType ];
		}
		Tile propTile	= SodaUtil.getTileByTag( strTag );
		propTile.m_enumPropType	= tile.m_enumRewardPropType;
		propTile.m_dirTag		= tile.m_dirTag;
		setTileToGrid( propTile, SodaUtil.getLayerByName("elem"), nKey );
		ParticleEffectObj.CreateAndShow( propTile, enumParticleEffectType.EnumPSEffectType_CreateProp ).delayRemoveEffect( 0.5f );
	}

	/// <summary>
	/// A cover goes: net, net terrain, trans, cookie, coc, ice or bubble, or an element bear; a cover of the
	/// second level (cookie2, coc2, ice2) turns into the first instead. A cover that goes scores and counts
	/// for its goal. A coc or net terrain hit does not grow this turn.
	/// </summary>
	public void removeNonBaseElemTile( ref Tile tile )
	{
		int nKey		= (int)( MapSize.x*tile.m_nRow + tile.m_nCol );
		string strTag	= tile.m_strTag;
		TileLayer layer	= null;
		foreach( TileLayer tileLayer in m_dictTileLayers.Values )
		{
			if( tileLayer.Tiles[nKey] == tile )
			{
				layer	= tileLayer;
			}
		}
		if( strTag == "blackcoc" )
		{
			m_bDelBlackCocFlag	= true;
		}
		else if( strTag.StartsWith("coc") )
		{
			m_bDelWhiteCocFlag	= true;
		}
		else if( strTag.StartsWith("netTerrain") )
		{
			m_bRemoveNetTerrainFlag	= true;
		}
		if( strTag.StartsWith("cookie") )
		{
			SodaUtil.useEffect( (Vector2)tile.transform.position, enumParticleEffectType.EnumPSEffectType_COOKIEBLAST );
		}

		if( strTag.EndsWith("2") )
		{
			setTileToGrid( SodaUtil.getTileByTag( strTag.Substring( 0, strTag.Length-1 ) + "1" ), layer, nKey );
		}
		else
		{
			layer.Tiles[nKey]	= null;
			addScore( SodaUtil.getScore( strTag ) );
			collectTarget( strTag );
		}
		Destroy( tile.gameObject );
	}

	// A new tile takes the cell in the layer.
	private void setTileToGrid( Tile tile, TileLayer layer, int nKey )
	{
		int nRow	= nKey / (int)MapSize.x;
		int nCol	= nKey % (int)MapSize.x;
		tile.m_nRow	= nRow;
		tile.m_nCol	= nCol;
		tile.gameObject.name	= "Tile_" + nCol + "_" + nRow;
		tile.transform.position	= SodaUtil.GetGridIndexPosInWorldSpace( new Vector2( nCol, nRow ) );
		layer.Tiles[nKey]	= tile;
	}

	// A piece that goes counts for the goal of its tag, and the goal's count on screen follows.
	private void collectTarget( string strTag )
	{
		LevelDataMapUtil.instance.addCollectTargetNum( strTag, 1, 0 );
		showTargetCount( strTag );
	}

	// The count on screen of the goal of the tag.
	private void showTargetCount( string strTag )
	{
		string strKey	= LevelTargetInfoLoader.getInstance().getTargetKeyByTag( strTag );
		List<TargetInfo> targetInfoList	= LevelDataMapUtil.instance.m_targetInfoList;
		for( int ii=0; ii<targetInfoList.Count; ii++ )
		{
			if( targetInfoList[ii].key == strKey )
			{
				LevelDataMapUtil.instance.m_GameSceneUI.SetCollectedCount( strKey, targetInfoList[ii].collectCount, targetInfoList[ii].targetCount );
			}
		}
	}

	// A nut that has come to rest on a way out (nutOut of the nutInfo layer) leaves the board: it counts for
	// its goal and is no longer on the map.
	private void removeNutsOut()
	{
		TileLayer nutInfoLayer	= SodaUtil.getLayerByName("nutInfo");
		if( nutInfoLayer == null )
		{
			return;
		}
		TileLayer elemLayer	= SodaUtil.getLayerByName("elem");
		for( int ii=0; ii<elemLayer.Tiles.Length; ii++ )
		{
			Tile tile	= elemLayer.Tiles[ii];
			if( tile == null || !tile.m_strTag.StartsWith("nut") || !tile.m_bStableFlag || tile.m_dropPath.Count > 0
				|| nutInfoLayer.Tiles[ii] == null || nutInfoLayer.Tiles[ii].m_strTag != "nutOut" )
			{
				continue;
			}
			if( tile.m_strTag == "nut1" )
			{
				m_nCurLevelNut1--;
			}
			else
			{
				m_nCurLevelNut2--;
			}
			removeTile( tile.gameObject );
		}
	}

	// A rabbit none of whose cells is covered any more is found: it leaves the board and counts for its
	// goal.
	private void findBears()
	{
		bool[] findFlags	= new bool[ m_bears.Count ];
		for( int ii=0; ii<m_bears.Count; ii++ )
		{
			findFlags[ii]	= m_bears[ii].bFindFlag;
		}
		SodaUtil.CheckBearFlag();
		for( int ii=0; ii<m_bears.Count; ii++ )
		{
			if( findFlags[ii] || !m_bears[ii].bFindFlag )
			{
				continue;
			}
			TileLayer bearLayer	= SodaUtil.getLayerByName("bear");
			Grid grid	= m_bears[ii].useGrids[0];
			int nKey	= (int)( MapSize.x*grid.nRow + grid.nCol );
			Tile bearTile	= bearLayer.Tiles[nKey];
			bearLayer.Tiles[nKey]	= null;
			addScore( SodaUtil.getScore( bearTile.m_strTag ) );
			collectTarget( bearTile.m_strTag );
			Destroy( bearTile.gameObject );
		}
	}

	/// <summary>
	/// Colour bombs: one a blast hit (m_listActiveProp5s) fires once it is still; an element a bolt struck
	/// goes when the bolt is done (m_bUseProp5Complete), or turns into the special it was given and fires.
	/// </summary>
	private void updateProp5()
	{
		for( int ii=m_listActiveProp5s.Count-1; ii>=0; ii-- )
		{
			Tile prop5	= m_listActiveProp5s[ii];
			if( prop5 != null && prop5.m_enumPropType != enumPROPTYPE.PropType_5 )
			{
				m_listActiveProp5s.RemoveAt( ii );
				continue;
			}
			if( prop5 != null && ( !prop5.m_bStableFlag || prop5.m_dropPath.Count > 0 ) )
			{
				continue;
			}
			m_listActiveProp5s.RemoveAt( ii );
			SodaUtil.useProp( prop5 );
		}

		TileLayer elemLayer	= SodaUtil.getLayerByName("elem");
		for( int ii=0; ii<elemLayer.Tiles.Length; ii++ )
		{
			Tile tile	= elemLayer.Tiles[ii];
			if( tile == null || !tile.m_bUseProp5Complete )
			{
				continue;
			}
			tile.m_bUseProp5Complete	= false;
			if( tile.m_useProp5ReplaceProp != null )
			{
				Tile propTile	= tile.m_useProp5ReplaceProp;
				tile.m_useProp5ReplaceProp	= null;
				SodaUtil.replaceTileSrcToDes( tile, ref propTile );
				propTile.m_bUsedProp5Flag	= false;
				SodaUtil.useProp( propTile );
			}
			else if( tile.m_bUsedProp5Flag )
			{
				tile.m_bUsedProp5Flag	= false;
				SodaUtil.useRemovePropInKey( ii );
			}
		}
	}

	// A colour bomb whose bolts are done goes; its remove type hits the coc and trans beside it.
	public void removeProp5( object go )
	{
		GameObject propGo	= go as GameObject;
		if( propGo == null )
		{
			return;
		}
		Tile tile	= propGo.GetComponent<Tile>();
		SodaUtil.InitTileMapInstance( this );
		SodaUtil.markTileNeedRemove( ref tile );
	}

	// The T bombs' second blast, once the board is still after their first.
	private bool fireSecondBombs()
	{
		bool bFired	= false;
		TileLayer elemLayer	= SodaUtil.getLayerByName("elem");
		for( int row=getSubBoardStartY(); row<getSubBoardEndY(); row++ )
		{
			for( int col=getSubBoardStartX(); col<getSubBoardEndX(); col++ )
			{
				Tile tile	= elemLayer.Tiles[ (int)( MapSize.x*row + col ) ];
				if( tile != null && tile.m_enumPropType == enumPROPTYPE.PropType_2T )
				{
					SodaUtil.useProp( tile );
					bFired	= true;
				}
			}
		}
		return bFired;
	}

	/// <summary>
	/// The board is still after it moved. In order: a gingerman that ran away ends the level; met goals
	/// start the bonus; a move's turn ends (wheels turn, coc and net terrain grow unless hit, gingermen
	/// hop); a finished sub-level slides to the next, a finished sub-board pans to the next; no moves left
	/// ends the level; a board with no move shuffles.
	/// </summary>
	private void checkLevelState()
	{
		LevelDataMapUtil levelMap	= LevelDataMapUtil.instance;
		GameSceneUIScript gameSceneUI	= levelMap.m_GameSceneUI;
		if( m_enumGameStatus == enumGameStatus.STATUS_OVER_MICERUNAWAY )
		{
			m_enumGameStatus	= enumGameStatus.STATUS_OVER_OUTMOVE;
			gameSceneUI.ShowOutMove( ref levelMap.m_targetInfoList, true );
			return;
		}
		if( m_enumGameStatus != enumGameStatus.STATUS_RUNNING )
		{
			return;
		}
		if( levelMap.isLevelTargetFinished() )
		{
			m_enumGameStatus	= enumGameStatus.STATUS_PASS;
			m_bAutoRowProp		= false;
			SodaUtil.useAutoProp();
			return;
		}
		if( m_bPlayerMoveFlag )
		{
			m_bPlayerMoveFlag	= false;
			endTurn();
			m_fStableTime		= 0f;
			m_bCheckStateFlag	= true;
			return;
		}
		if( levelMap.m_nCurMapIndex < levelMap.m_nTotalSubLevelNum-1 && levelMap.isSubLevelTargetCompleted() && !hasTargetTileInSubBoard() )
		{
			levelMap.playNextSubLevel();
			levelMap.m_curTileMap.m_enumGameStatus	= enumGameStatus.STATUS_RUNNING;
			return;
		}
		if( m_bBigBoardFlag && m_nCurSubBoardIndex < m_listSubBoardInfos.Count-1 && !hasTargetTileInSubBoard() )
		{
			moveToNextSubBoard();
			return;
		}
		if( levelMap.m_nCurMoves <= 0 )
		{
			m_enumGameStatus	= enumGameStatus.STATUS_OVER_OUTMOVE;
			gameSceneUI.ShowOutMove( ref levelMap.m_targetInfoList, false );
			return;
		}
		Tile tile1;
		Tile tile2;
		if( !SwapCookieUtil.isMatch3Enable( out tile1, out tile2, true ) )
		{
			shuffle();
		}
	}

	private void endTurn()
	{
		SodaUtil.UpdateWheelElem();
		if( !m_bRemoveNetTerrainFlag )
		{
			SodaUtil.growNetTerrain();
		}
		if( !m_bDelWhiteCocFlag )
		{
			SodaUtil.growWhiteCoc();
		}
		if( !m_bDelBlackCocFlag )
		{
			SodaUtil.growBlackCoc();
		}
		SodaUtil.resetGingermanFlag();
		SodaUtil.updateGingerman();
	}

	/// <summary>
	/// The bonus once the goals are met: the specials on the board have fired; the moves left turn into
	/// line specials, which fire a few at a time as the board is still (SodaUtil.useAutoProp) until none
	/// is left; then the level complete panel, with the stars of the score.
	/// </summary>
	private void updatePass()
	{
		if( m_bUseAutoPropFinished )
		{
			LevelDataMapUtil levelMap	= LevelDataMapUtil.instance;
			int nScore	= levelMap.m_nTotalScore;
			m_enumGameStatus	= enumGameStatus.STATUS_OVER_PASS;
			levelMap.m_GameSceneUI.ShowLevelComplete( LevelDropParamLoader.getInstance().getStarByScore( levelMap.m_nLevelID, nScore ), nScore );
			return;
		}
		if( !m_bAutoRowProp )
		{
			SodaUtil.restMoveToProp();
			m_bAutoRowProp	= true;
			m_fStableTime	= 0f;
			return;
		}
		SodaUtil.useAutoProp();
	}

	// Whether a goal piece is left in the window (jam is spread, so its tiles are no goal left).
	private bool hasTargetTileInSubBoard()
	{
		int nLevelID	= LevelDataMapUtil.instance.m_nLevelID;
		foreach( TileLayer layer in m_dictTileLayers.Values )
		{
			for( int row=getSubBoardStartY(); row<getSubBoardEndY(); row++ )
			{
				for( int col=getSubBoardStartX(); col<getSubBoardEndX(); col++ )
				{
					Tile tile	= layer.Tiles[ (int)( MapSize.x*row + col ) ];
					if( tile != null && tile.m_strTag != "jam" && LevelTargetInfoLoader.getInstance().isLevelTargetType( nLevelID, tile.m_strTag ) )
					{
						return true;
					}
				}
			}
		}
		return false;
	}

	// A big board pans to its next sub-board, as the preview pans between them.
	private void moveToNextSubBoard()
	{
		m_nCurSubBoardIndex++;
		m_bBigBoardMovingFlag	= true;
		SodaUtil.hideProbTileImage();
		subBoardInfo subInfo	= m_listSubBoardInfos[ m_nCurSubBoardIndex ];
		Vector3 pos	= new Vector3( m_nTotalMapWidth/2.0f-subInfo.m_nCentx-0.5f, m_nTotalMapHeight/2.0f-subInfo.m_nCenty-0.5f, 0 );
		LTDescr lt	= LeanTween.move( gameObject, pos, 1.5f ).setEase( LeanTweenType.easeInOutSine );
		lt.setOnComplete( ()=>
		{
			SodaUtil.InitTileMapInstance( this );
			m_bBigBoardMovingFlag	= false;
			InitBigBoardCellMap();
			SodaUtil.showProbTileImage();
		});
	}

	// No move is left: the plain elements change places, two at a time, through the middle of the board.
	private void shuffle()
	{
		List<Tile> tiles	= new List<Tile>();
		getAllBasicTiles( ref tiles );
		while( tiles.Count > 1 )
		{
			Tile tile1	= takeRandomTile( tiles );
			Tile tile2	= takeRandomTile( tiles );
			SodaUtil.SuffleSwapTwoTile( ref tile1, ref tile2 );
		}
		if( tiles.Count == 1 )
		{
			Tile tile	= tiles[0];
			SodaUtil.SuffleSingleTile( ref tile );
		}
	}

	private Tile takeRandomTile( List<Tile> tiles )
	{
		int nIndex	= Random.Range( 0, tiles.Count );
		Tile tile	= tiles[nIndex];
		tiles.RemoveAt( nIndex );
		return tile;
	}

	// ---- the player ----

	// A press held from before the player could move is no move.
	private void resetTouch()
	{
		m_bTouchDown	= Input.GetMouseButton(0);
		m_nTouchKey		= -1;
	}

	/// <summary>
	/// The pointer on the board (Camera.main.ScreenToWorldPoint of the mouse): a press that moves from its
	/// cell toward a neighbour swaps the two; a press released on its own cell taps it.
	/// </summary>
	private void updateInput()
	{
		bool bPress	= Input.GetMouseButton(0);
		Vector3 worldPos	= Camera.main.ScreenToWorldPoint( Input.mousePosition );
		int nKey	= -1;
		if( SodaUtil.IsInTileMap( worldPos ) )
		{
			Vector2 gridIndex	= SodaUtil.TransformPositionToGridIndex( worldPos );
			int nRow	= (int)gridIndex.y;
			int nCol	= (int)gridIndex.x;
			if( nCol >= getSubBoardStartX() && nCol < getSubBoardEndX() && nRow >= getSubBoardStartY() && nRow < getSubBoardEndY() )
			{
				nKey	= (int)( MapSize.x*nRow + nCol );
			}
		}
		if( !bPress )
		{
			if( m_bTouchDown && !m_bTouchMoved && m_nTouchKey != -1 && nKey == m_nTouchKey )
			{
				tapTile( nKey );
			}
			m_bTouchDown	= false;
			return;
		}
		if( !m_bTouchDown )
		{
			m_bTouchDown	= true;
			m_nTouchKey		= nKey;
			m_bTouchMoved	= false;
			return;
		}
		if( m_bTouchMoved || m_nTouchKey == -1 || nKey == -1 || nKey == m_nTouchKey )
		{
			return;
		}
		m_bTouchMoved	= true;
		swapTile( m_nTouchKey, nKey );
	}

	// The pressed element swaps with its neighbour on the side the pointer went (the larger way).
	private void swapTile( int nSrcKey, int nToKey )
	{
		int nWidth	= (int)MapSize.x;
		int nRowOff	= nToKey / nWidth - nSrcKey / nWidth;
		int nColOff	= nToKey % nWidth - nSrcKey % nWidth;
		int nSide	= nRowOff < 0 ? 2 : 3;
		if( System.Math.Abs( nColOff ) > System.Math.Abs( nRowOff ) )
		{
			nSide	= nColOff < 0 ? 0 : 1;
		}
		int nDesKey	= getNeighbourKeys( nSrcKey )[ nSide ];
		if( nDesKey == -1 )
		{
			return;
		}
		TileLayer elemLayer	= SodaUtil.getLayerByName("elem");
		Tile srcTile	= elemLayer.Tiles[nSrcKey];
		Tile desTile	= elemLayer.Tiles[nDesKey];
		if( srcTile == null || desTile == null || !srcTile.isCanMove() || !desTile.isCanMove() )
		{
			return;
		}
		startTurn();
		if( SwapCookieUtil.swapOperate( ref srcTile, ref desTile ) )
		{
			useMove();
		}
	}

	// A tap uses the booster chosen, or fires a special.
	private void tapTile( int nKey )
	{
		Tile tile	= SodaUtil.getLayerByName("elem").Tiles[nKey];
		string strGameItemKey	= LevelDataMapUtil.instance.m_GameSceneUI.getCurGameItemKey();
		if( strGameItemKey != string.Empty )
		{
			useGameItem( strGameItemKey, nKey, tile );
			return;
		}
		if( tile != null && tile.isCanMoveProp() )
		{
			startTurn();
			SodaUtil.useProp( tile );
			useMove();
		}
	}

	/// <summary>
	/// A booster on the cell tapped, as its guide tells: the lollipop (booster1) smashes what is there, the
	/// striped one (booster2) that and its row and column, booster3 every element of the tapped one's
	/// colour (or sets off a special with them). It costs the item, not a move.
	/// </summary>
	private void useGameItem( string strGameItemKey, int nKey, Tile tile )
	{
		if( strGameItemKey == Config.GAMEITEM_KEY[2] )
		{
			if( tile == null || ( tile.m_strSamekindSubTag == string.Empty && tile.m_enumPropType == enumPROPTYPE.PropType_NULL ) )
			{
				return;
			}
			SodaUtil.useGameItemSelEffect( tile.transform.position, strGameItemKey );
			SwapCookieUtil.UseBooster3Fun( tile );
		}
		else
		{
			int nRow	= nKey / (int)MapSize.x;
			int nCol	= nKey % (int)MapSize.x;
			Vector2 pos	= SodaUtil.GetGridIndexPosInWorldSpace( new Vector2( nCol, nRow ) );
			SodaUtil.useGameItemSelEffect( pos, strGameItemKey );
			SodaUtil.useRemovePropInKey( nKey, true );
			if( strGameItemKey == Config.GAMEITEM_KEY[1] )
			{
				AudioManager.instance.PlayCrossLineBlastSound();
				SodaUtil.useEffect( pos, enumParticleEffectType.EnumPSEffectType_EFFECT4HV );
				crossRemoveElem( nRow, nCol );
			}
		}
		LevelDataMapUtil.instance.m_GameSceneUI.useGameItem();
	}

	// The cross blast: out from the cell along its row and column, each way stopping at a pretzel.
	private void crossRemoveElem( int nRow, int nCol )
	{
		int[] rowSteps	= { 1, -1, 0, 0 };
		int[] colSteps	= { 0, 0, 1, -1 };
		for( int ii=0; ii<4; ii++ )
		{
			int row	= nRow + rowSteps[ii];
			int col	= nCol + colSteps[ii];
			while( row >= getSubBoardStartY() && row < getSubBoardEndY() && col >= getSubBoardStartX() && col < getSubBoardEndX() )
			{
				if( SodaUtil.dealNeedRemoveElem( (int)( MapSize.x*row + col ) ) == 2 )
				{
					break;
				}
				row	+= rowSteps[ii];
				col	+= colSteps[ii];
			}
		}
	}

	// A move begins a turn: nothing is hit yet.
	private void startTurn()
	{
		m_bRemoveNetTerrainFlag	= false;
		m_bDelBlackCocFlag		= false;
		m_bDelWhiteCocFlag		= false;
		m_nAutoMatchNum			= 0;
	}

	// A move made: it is spent, the quit panel no longer leaves without one, and a guided step is done.
	private void useMove()
	{
		LevelDataMapUtil levelMap	= LevelDataMapUtil.instance;
		levelMap.m_nCurMoves--;
		levelMap.m_GameSceneUI.moveCount		= levelMap.m_nCurMoves;
		levelMap.m_GameSceneUI.m_bNoOperateFlag	= false;
		m_bPlayerMoveFlag	= true;
		if( m_bGuid2Time )
		{
			GuidInfo2PanelScript.CloseGuide2Panel();
		}
	}

	// ---- growth ----

	/// <summary>
	/// Coc grows: "coc2" thickens the coc1 on the cell; "coc1" or "blackcoc" covers the cell and takes the
	/// element there. The goal's count on screen follows (the grower raised its total).
	/// </summary>
	public void handleGrowCOC( int nKey, string strTag )
	{
		TileLayer cocLayer	= SodaUtil.getLayerByName("coc");
		TileLayer elemLayer	= SodaUtil.getLayerByName("elem");
		Tile oldTile	= cocLayer.Tiles[nKey];
		if( oldTile == null )
		{
			oldTile	= elemLayer.Tiles[nKey];
			elemLayer.Tiles[nKey]	= null;
		}
		if( oldTile != null )
		{
			Destroy( oldTile.gameObject );
		}
		setTileToGrid( SodaUtil.getTileByTag( strTag ), cocLayer, nKey );
		showTargetCount( strTag );
	}

	// Net terrain grows over the element on the cell.
	public void handleGrowNetTerrain( int nKey )
	{
		setTileToGrid( SodaUtil.getTileByTag("netTerrain"), SodaUtil.getLayerByName("netTerrain"), nKey );
		showTargetCount( "netTerrain" );
	}

	// ---- sounds ----

	public void delayPlayCreateItemSound( float fDelay )
	{
		StartCoroutine( playSound( fDelay, AudioManager.instance.PlayCreateItemSound ) );
	}

	public void delayPlayTwoUFOBlastSound( float fDelay )
	{
		StartCoroutine( playSound( fDelay, AudioManager.instance.PlayTwoUFOBlastSound ) );
	}

	private IEnumerator playSound( float fDelay, System.Action playFun )
	{
		yield return new WaitForSeconds( fDelay );
		playFun();
	}
}
