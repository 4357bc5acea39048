using System;
using System.Collections.Generic;

/// <summary>
/// Level file with sub-levels and the drop chances of its probability tiles, by tag.
/// </summary>
[Serializable]
public class LevelDataMultiLevelCustomProb
{
	public int						nVersion;
	public int						nLevelID;
	public Dictionary<string, int>	mapCustomProb		= new Dictionary<string, int>();
	public List<SubLevelData>		listSubLevelData	= new List<SubLevelData>();
}
