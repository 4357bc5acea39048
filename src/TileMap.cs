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
	}

	// The game loop's (#6): which flow heads may drop new elements.
	public void initLevelCanDropNewElemFlag()
	{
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

	public void addScore( int nScore )
	{
		LevelDataMapUtil.instance.m_nTotalScore	+= nScore;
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

	// ---- the game loop's (#6) ----

	public void removeTile( GameObject go )
	{
	}

	public void removeNonBaseElemTile( ref Tile tile )
	{
	}

	public void removeProp5( object go )
	{
	}

	public void handleGrowCOC( int nKey, string strTag )
	{
	}

	public void handleGrowNetTerrain( int nKey )
	{
	}

	public void delayPlayCreateItemSound( float fDelay )
	{
	}

	public void delayPlayTwoUFOBlastSound( float fDelay )
	{
	}
}
