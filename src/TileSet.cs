using System;
using System.Collections.Generic;

/// <summary>
/// A list of tile kinds. TileSetManager keeps them in a fixed order: base, dir, bear, conveyor, board.
/// </summary>
[Serializable]
public class TileSet
{
	public List<TileData>	TileList	= new List<TileData>();
}
