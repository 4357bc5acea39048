using System;
using System.Collections.Generic;

/// <summary>
/// One map of a level with several sub-levels, or the whole of a big board.
/// </summary>
[Serializable]
public class SubLevelData
{
	public int				nMapSizex;
	public int				nMapSizey;
	public List<LayerData>	listLayerData	= new List<LayerData>();
}
