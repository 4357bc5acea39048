using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The tile sets asset (Resources/TileSets). Set order is fixed: 0 base elements and everything else the
/// board shows, 1 dir, 2 bear, 3 conveyor, 4 board. The first six base tiles are elem1 to elem6.
/// </summary>
public class TileSetManager : ScriptableObject {

	public List<TileSet>	TileSets	= new List<TileSet>();

	/// <summary>
	/// Drops the tiles whose sprite is gone, so no tile is created without one.
	/// </summary>
	public void ClearDeletedTextures()
	{
		for( int ii=0; ii<TileSets.Count; ii++ )
		{
			TileSets[ii].TileList.RemoveAll( data => data.Sprite == null );
		}
	}

	/// <summary>
	/// A random base element (elem1 to elem7) for the current level. With bProbFlag the level's drop
	/// chances decide; without it each colour the level drops is as likely. Null when the tag is not in the
	/// base set.
	/// </summary>
	public TileData getRandomDropTileData( bool bProbFlag )
	{
		float[]	probRange	= LevelDropParamLoader.getInstance().m_runTimeBaseDropElemProbRange;
		int		nFind		= -1;
		if( bProbFlag )
		{
			// Same roll as the bottle colours: the first threshold not below it.
			int nRandom	= Random.Range( 0, 10000 + 1 );
			for( int ii=0; ii<7; ii++ )
			{
				if( nRandom <= probRange[ii] )
				{
					nFind	= ii;
					break;
				}
			}
		}
		else
		{
			List<int>	listColors	= new List<int>();
			float		fPre		= 0;
			for( int ii=0; ii<7; ii++ )
			{
				if( probRange[ii] > fPre )
				{
					listColors.Add( ii );
				}
				fPre	= probRange[ii];
			}
			nFind	= listColors[ Random.Range( 0, listColors.Count ) ];
		}

		string strTag	= "elem" + (nFind+1);
		List<TileData>	tileList	= TileSets[0].TileList;
		for( int ii=0; ii<tileList.Count; ii++ )
		{
			if( tileList[ii].Tag == strTag )
			{
				return tileList[ii];
			}
		}
		return null;
	}
}
