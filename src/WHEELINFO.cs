using System.Collections.Generic;

/// <summary>
/// A wheel turning the four elements of a 2x2 square. useGrids holds the cells row by row: bottom left,
/// bottom right, top left, top right.
/// </summary>
public class WHEELINFO
{
	public List<Grid>	useGrids	= new List<Grid>();
}
