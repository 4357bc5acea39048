/// <summary>
/// One 9x9 board of a big board: its number, its centre cell and its window.
/// </summary>
public class subBoardInfo
{
	public int m_nSubBoardIndex;
	public int m_nCentx;
	public int m_nCenty;
	public int m_nStartx;
	public int m_nStarty;
	public int m_nWidth;
	public int m_nHeight;
}
