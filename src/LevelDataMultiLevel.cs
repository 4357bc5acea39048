using System;
using System.Collections.Generic;

/// <summary>
/// Level file with one or more sub-levels, played one after the other.
/// </summary>
[Serializable]
public class LevelDataMultiLevel
{
	public int					nVersion;
	public int					nLevelID;
	public List<SubLevelData>	listSubLevelData	= new List<SubLevelData>();
}
