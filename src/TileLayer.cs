using UnityEngine;

/// <summary>
/// One layer of a tile map ("elem", "dir", "ice" ...): a slot per cell, key = MapSize.x * row + col.
/// </summary>
public class TileLayer : MonoBehaviour {

	public Tile[]	Tiles;
	public int		Alpha			= 255;
	public int		PhysicsLayer	= 0;

	private string	m_strSortingLayer	= "Default";

	// Setting it moves the layer's tiles to that sorting layer.
	public string SortingLayer
	{
		get
		{
			return m_strSortingLayer;
		}
		set
		{
			m_strSortingLayer	= value;
			for( int ii=0; ii<Tiles.Length; ii++ )
			{
				Tile tile	= Tiles[ii];
				if( tile == null )
				{
					continue;
				}
				SpriteRenderer renderer	= tile.GetComponent<SpriteRenderer>();
				if( renderer != null )
				{
					renderer.sortingLayerName	= value;
				}
			}
		}
	}
}
