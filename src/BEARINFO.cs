using System.Collections.Generic;

/// <summary>
/// A rabbit hidden under the board's covers: the cells it takes, and whether it has been found (none of
/// its cells is covered any more).
/// </summary>
public struct BEARINFO
{
	public bool			bFindFlag;
	public List<Grid>	useGrids;
}
