using System;

/// <summary>
/// One tile of a level file's layer: its cell, its tag and its place in a flow.
/// </summary>
[Serializable]
public class TileParam
{
	public int		nRow;
	public int		nCol;
	public string	strTag;
	public int		nFallIndex;
}
