/// <summary>
/// Goal totals of the level (nMax*) and what has been collected of them.
/// </summary>
public class TARGETPARAMS
{
	public int nMaxNut1;
	public int nMaxNut2;
	public int nMaxNet;
	public int nMaxNetTerrain;
	public int nMaxBear;
	public int nMaxElemBear;
	public int nMaxBottle;
	public int nMaxCocBlack;
	public int nMaxCocWhite;
	public int nMaxIce;
	public int nMaxCookie;
	public int nMaxBalloon;
	public int nMaxRainbowCake;
	public int nMaxBubble;
	public int nMaxJam;

	public int nNut1;
	public int nNet;
	public int nNetTerrain;
	public int nBear;
	public int nElemBear;
	public int nBottle;
	public int nCocBlack;
	public int nCocWhite;
	public int nIce;
	public int nCookie;
	public int nJam;
}
