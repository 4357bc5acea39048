using UnityEngine;

/// <summary>
/// The soda water behind the board. It keeps the height of its top: the board's water line in play, or a
/// higher one while a guide panel shows the water.
/// </summary>
public class Water2DScript : MonoBehaviour {

	public float	m_fWaterTop			= 0f;
	public float	m_fGuideWaterTop	= 0f;
	public string	m_strGuidEffectName	= string.Empty;
	public bool		m_bGuideFlag		= false;

	public void setWaterTop( float fTop )
	{
		m_fWaterTop	= fTop;
	}

	// The guide effect the water plays with ("guide_bottle", "guide_bear").
	public void setGuidEffectParam( string strEffectName )
	{
		m_strGuidEffectName	= strEffectName;
	}

	public void setGuideWaterTop( float fTop )
	{
		m_fGuideWaterTop	= fTop;
		m_bGuideFlag		= true;
	}

	// Back to the board's water line.
	public void resetGuideWaterTop()
	{
		m_bGuideFlag	= false;
	}
}
