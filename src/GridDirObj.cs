using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Beginner tip: an arrow on the first cell of each flow, showing where the pieces come in, for a while.
/// </summary>
public class GridDirObj : MonoBehaviour {

	private const float SHOW_TIME	= 3.0f;

	private List<GameObject>	m_listArrows	= new List<GameObject>();

	void Start()
	{
		TileMap tileMap	= LevelDataMapUtil.instance.m_curTileMap;
		foreach( string key in tileMap.m_dictTilesDir.Keys )
		{
			Tile headTile	= tileMap.m_dictTilesDir[key][0];
			GameObject go	= Instantiate( Resources.Load<GameObject>( "prefabs/effects/gridDir" ) );
			go.transform.SetParent( LevelDataMapUtil.instance.m_objEffectDir.transform );
			go.transform.position	= headTile.transform.position;
			m_listArrows.Add( go );
		}
		StartCoroutine( hideArrows() );
	}

	private IEnumerator hideArrows()
	{
		yield return new WaitForSeconds( SHOW_TIME );

		for( int ii=0; ii<m_listArrows.Count; ii++ )
		{
			Destroy( m_listArrows[ii] );
		}
		Destroy( this );
	}
}
