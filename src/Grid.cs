/// <summary>
/// A cell of the board by row and column. Two grids are equal when they name the same cell.
/// </summary>
public struct Grid
{
	public int nRow;
	public int nCol;

	public Grid( int nRow, int nCol )
	{
		this.nRow	= nRow;
		this.nCol	= nCol;
	}

	public static bool operator ==( Grid a, Grid b )
	{
		return a.nRow == b.nRow && a.nCol == b.nCol;
	}

	public static bool operator !=( Grid a, Grid b )
	{
		return !( a == b );
	}

	public override bool Equals( object obj )
	{
		return obj is Grid && this == (Grid)obj;
	}

	public override int GetHashCode()
	{
		return nRow*1000 + nCol;
	}
}
