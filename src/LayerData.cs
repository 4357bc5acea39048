using System;
using System.Collections.Generic;

/// <summary>
/// One layer of a level file, by name ("elem", "dir", "ice" ...), with its tiles.
/// </summary>
[Serializable]
public class LayerData
{
	public string			strLayerName;
	public List<TileParam>	listTileParam	= new List<TileParam>();
}
