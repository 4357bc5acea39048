using System;
using System.Collections.Generic;

/// <summary>
/// Level file with a single map.
/// </summary>
[Serializable]
public class LevelData
{
	public int				nVersion;
	public int				nLevelID;
	public int				nMapSizex;
	public int				nMapSizey;
	public List<LayerData>	listLayerData	= new List<LayerData>();
}
