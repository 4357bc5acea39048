using UnityEngine;
using System.Collections.Generic;
using SODA;

/// <summary>
/// A tile of any layer: an element, a cover, a dir arrow ... Its tag names its kind; elements of one colour
/// share m_strSamekindSubTag ("elem3" for elem3, elem3_4H, elem3_bottle ...).
/// </summary>
public class Tile : MonoBehaviour {

	public int		m_nRow				= 0;
	public int		m_nCol				= 0;
	public string	m_strTag			= string.Empty;
	public string	m_dirTag			= string.Empty;
	public int		m_nFallIndex		= 0;
	public string	m_strSamekindSubTag	= string.Empty;

	public enumPROPTYPE	m_enumPropType			= enumPROPTYPE.PropType_NULL;
	public enumPROPTYPE	m_enumRewardPropType	= enumPROPTYPE.PropType_NULL;	// made when this tile is removed

	public bool		m_bStableFlag			= true;		// not moving
	public bool		m_bIsNeedRemove			= false;
	public int		m_nRemoveType			= 0;		// what its removal hits around it: 1 coc, 2 trans, 4 cookie, 8 balloon, 16 pretzel
	public bool		m_bRemoveAll			= false;
	public bool		m_bHasRemoved			= false;
	public bool		m_bHasRewardProp		= false;
	public List<Vector2>	m_dropPath		= new List<Vector2>();
	public bool		m_bMovePropElemComplete	= true;
	public bool		m_bPlayDelElemEffect	= true;
	public bool		m_bEnableDelScale		= true;
	public bool		m_bGridElemFlag			= true;		// false for a bee flying free of the board

	public bool		m_bUsedProp5Flag		= false;
	public bool		m_bUseProp5Complete		= false;
	public Tile		m_useProp5ReplaceProp	= null;

	public bool		m_bFishTarget			= false;
	public float	m_fSortValue			= 0f;
	public bool		m_bJamBeeFlag			= false;
	public bool		m_bNeedGrowJam			= false;
	public bool		m_bSwap2BombFlag		= false;
	public bool		m_bSwap2FishFlag		= false;
	public bool		m_bUpdateGingermanFlag	= false;
	public bool		m_bWaitingRemoveBottle	= false;
	public bool		m_bRiseWaterFlag		= false;

	public int		m_nRoundx				= 0;		// on a flow's head: how far behind it the next new element starts
	public int		m_nRoundy				= 0;
	public int		m_nRotationTimes		= 0;		// on a probability tile: turns it has counted

	public ParticleEffectObj	m_multiClipEffect	= null;		// on a probability tile: its glow

	private int m_nBreathHash	= Animator.StringToHash("breath");
	private int m_nIdleHash		= Animator.StringToHash("idle");
	private int m_nBlinkHash	= Animator.StringToHash("blink");
	private int m_nRotateHash	= Animator.StringToHash("rotate");

	private const float	DROP_SPEED	= 8f;		// world units (cells) a second

	/// <summary>
	/// The colour of a coloured element: "elem" and its digit, for the plain piece, its specials and its
	/// bottle. Empty for everything else (covers, nuts, gingermen, the colour bomb elem_5), which never
	/// matches. A probability tile gets its glow here.
	/// </summary>
	public void initSameKindSubTag()
	{
		m_strSamekindSubTag	= string.Empty;
		if( m_strTag.Contains("Prob") )
		{
			m_multiClipEffect	= ParticleEffectObj.playEffect( "prefabs/effects/multiClipEffect", Vector2.zero, transform );
			return;
		}
		if( m_strTag.Length < 5 || !m_strTag.StartsWith("elem") || !char.IsDigit( m_strTag[4] ) || isGingerman() )
		{
			return;
		}
		m_strSamekindSubTag	= m_strTag.Substring( 0, 5 );
	}

	public bool isSameKind( Tile tile )
	{
		if( tile == null || m_strSamekindSubTag == string.Empty )
		{
			return false;
		}
		return m_strSamekindSubTag == tile.m_strSamekindSubTag;
	}

	// Falls with the flow: everything on the elem layer but the pieces fixed to their cell and the ones a
	// net, net terrain or trans holds.
	public bool canDrop()
	{
		int nKey	= (int)( TileMap.GetInstance().MapSize.x*m_nRow + m_nCol );
		return !isFixedElem() && !SodaUtil.isNetTileKey( nKey );
	}

	/// <summary>
	/// The player can swap it: an element on the board, not fixed to its cell, under no net, net terrain
	/// or trans.
	/// </summary>
	public bool isCanMove()
	{
		if( !m_bGridElemFlag || isFixedElem() )
		{
			return false;
		}
		int nKey	= (int)( TileMap.GetInstance().MapSize.x*m_nRow + m_nCol );
		return !SodaUtil.isNetTileKey( nKey );
	}

	// A special piece the player can swap or fire.
	public bool isCanMoveProp()
	{
		return m_enumPropType != enumPROPTYPE.PropType_NULL && isCanMove();
	}

	// elem1man to elem6man.
	public bool isGingerman()
	{
		return m_strTag.StartsWith("elem") && m_strTag.EndsWith("man");
	}

	public bool isBottleElem()
	{
		return m_strTag.Contains("_bottle");
	}

	private bool isFixedElem()
	{
		return m_strTag.Contains("balloon") || m_strTag == "pretzel" || m_strTag.Contains("rainbowcake");
	}

	// ---- falling ----

	/// <summary>
	/// A new element falls: it first goes as far down its flow as it can now.
	/// </summary>
	public void drop()
	{
		drop( false );
	}

	/// <summary>
	/// Falls along m_dropPath, the world points of the cells it passes (the first where it starts); it is
	/// not stable until it lands. bOldElem: an element of the board, whose path the drop sweep has built;
	/// a new element builds its own first.
	/// </summary>
	public void drop( bool bOldElem )
	{
		if( !bOldElem )
		{
			int nRow	= m_nRow;
			int nCol	= m_nCol;
			enumCheckDropType dropType	= enumCheckDropType.CheckDropType_LEFT;
			while( initDropPath_new( ref nRow, ref nCol, ref dropType ) )
			{
			}
		}
		if( m_dropPath.Count < 2 )
		{
			return;
		}
		m_bStableFlag	= false;
	}

	/// <summary>
	/// One step of the element (in the cell nRow, nCol) down its flow, if it can take it now: into the next
	/// cell of the flow when that is empty and takes elements, or else into the empty cell beside that one,
	/// on the dropType side, when nothing can reach that cell down its own flow. The element takes the cell
	/// in the elem layer at once (nRow and nCol follow it) and the cell's point is added to its path. False
	/// when it stays: it is marked for removal, gathering into a special, moving otherwise, or does not
	/// drop.
	/// </summary>
	public bool initDropPath_new( ref int nRow, ref int nCol, ref enumCheckDropType dropType )
	{
		TileMap tileMap	= TileMap.GetInstance();
		int nWidth	= (int)tileMap.MapSize.x;
		if( m_bIsNeedRemove || !m_bMovePropElemComplete || ( !m_bStableFlag && m_dropPath.Count == 0 ) || !canDrop() )
		{
			return false;
		}
		int nNextKey	= SodaUtil.getNextDirKey( nRow, nCol );
		if( nNextKey < 0 )
		{
			return false;
		}
		TileLayer elemLayer	= SodaUtil.getLayerByName("elem");
		int nNextRow	= nNextKey / nWidth;
		int nNextCol	= nNextKey % nWidth;
		if( elemLayer.Tiles[nNextKey] == null && SodaUtil.isCanDropGrid( nNextRow, nNextCol ) )
		{
			moveToGrid( elemLayer, ref nRow, ref nCol, nNextRow, nNextCol );
			return true;
		}

		int nSide		= ( dropType == enumCheckDropType.CheckDropType_LEFT ) ? -1 : 1;
		int nSideRow	= nNextRow;
		int nSideCol	= nNextCol;
		if( nNextCol == nCol )
		{
			nSideCol	+= nSide;
		}
		else
		{
			nSideRow	+= nSide;
		}
		if( nSideRow < 0 || nSideCol < 0 || nSideRow >= tileMap.MapSize.y || nSideCol >= nWidth )
		{
			return false;
		}
		if( elemLayer.Tiles[ nWidth*nSideRow + nSideCol ] != null || !SodaUtil.isCanDropGrid( nSideRow, nSideCol ) || !SodaUtil.isNoDrop( nSideRow, nSideCol ) )
		{
			return false;
		}
		moveToGrid( elemLayer, ref nRow, ref nCol, nSideRow, nSideCol );
		return true;
	}

	// The element leaves its cell for the next one; its flow tag is the new cell's.
	private void moveToGrid( TileLayer elemLayer, ref int nRow, ref int nCol, int nToRow, int nToCol )
	{
		int nWidth	= (int)TileMap.GetInstance().MapSize.x;
		elemLayer.Tiles[ nWidth*nRow + nCol ]		= null;
		elemLayer.Tiles[ nWidth*nToRow + nToCol ]	= this;
		if( m_dropPath.Count == 0 )
		{
			m_dropPath.Add( transform.position );
		}
		m_dropPath.Add( SodaUtil.GetGridIndexPosInWorldSpace( new Vector2( nToCol, nToRow ) ) );
		nRow	= nToRow;
		nCol	= nToCol;
		m_nRow	= nToRow;
		m_nCol	= nToCol;
		m_dirTag	= SodaUtil.getDirTagByGrid( nToRow, nToCol );
		gameObject.name	= "Tile_" + nToCol + "_" + nToRow;
	}

	// A falling element moves down its path; it is stable again on its last point.
	void Update()
	{
		if( m_bStableFlag || m_dropPath.Count < 2 )
		{
			return;
		}
		float fStep	= DROP_SPEED * Time.deltaTime;
		Vector3 pos	= transform.position;
		while( m_dropPath.Count > 1 )
		{
			Vector3 nextPos	= new Vector3( m_dropPath[1].x, m_dropPath[1].y, pos.z );
			float fDis	= Vector3.Distance( pos, nextPos );
			if( fDis > fStep )
			{
				pos	= pos + ( nextPos - pos ) * ( fStep / fDis );
				break;
			}
			fStep	-= fDis;
			pos		= nextPos;
			m_dropPath.RemoveAt( 0 );
		}
		transform.position	= pos;
		if( m_dropPath.Count < 2 )
		{
			m_dropPath.Clear();
			m_bStableFlag	= true;
		}
	}

	/// <summary>
	/// Called on the element a gingerman hops onto (SodaUtil.gingerManJump): the gingerman at srcPos and
	/// this element change cells, and each moves to the other's place.
	/// </summary>
	public void playGingermanJump( Vector3 srcPos, Vector3 desPos, float fTime )
	{
		TileMap tileMap	= TileMap.GetInstance();
		Vector2 gridIndex	= SodaUtil.TransformPositionToGridIndex( srcPos );
		Tile gingerman	= SodaUtil.getLayerByName("elem").Tiles[ (int)( tileMap.MapSize.x*gridIndex.y + gridIndex.x ) ];
		Tile srcTile	= gingerman;
		Tile desTile	= this;
		SodaUtil.swapTileInMemory( ref srcTile, ref desTile );
		LeanTween.move( gingerman.gameObject, desPos, fTime );
		LeanTween.move( gameObject, srcPos, fTime );
	}

	// ---- idle animations ----

	public void playGingermanBreath()
	{
		playAnimation( m_nBreathHash );
	}

	public void playBottleBreathAnim()
	{
		playAnimation( m_nBreathHash );
	}

	public void playBubbleBearIdle()
	{
		playAnimation( m_nIdleHash );
	}

	public void playElemBearbreath()
	{
		playAnimation( m_nBreathHash );
	}

	public void playBubbleBearBreath()
	{
		playAnimation( m_nBreathHash );
	}

	public void playNormalIdleAni()
	{
		playAnimation( m_nIdleHash );
	}

	public void playGingermanBlink()
	{
		playAnimation( m_nBlinkHash );
	}

	public void playWheelRotateEffect()
	{
		playAnimation( m_nRotateHash );
	}

	private void playAnimation( int nHash )
	{
		Animator animator	= GetComponent<Animator>();
		if( animator == null )
		{
			animator	= gameObject.AddComponent<Animator>();
		}
		animator.SetBool( nHash, true );
	}
}
