using UnityEngine;
using System.Collections;

/// <summary>
/// The colour bomb's bolt from the bomb to one target. When it is removed the target's strike is complete
/// (m_bUseProp5Complete), and the target can go.
/// </summary>
public class LightningBolt : MonoBehaviour {

	public Tile	m_startTile		= null;
	public Tile	m_targetTile	= null;

	public static LightningBolt CreateAndShow( Tile startTile, Tile targetTile, Transform parent )
	{
		GameObject go	= Instantiate( Resources.Load<GameObject>( "prefabs/effects/LightningBolt" ) );
		go.transform.SetParent( parent );
		go.transform.position	= startTile.transform.position;
		LightningBolt bolt	= go.GetComponent<LightningBolt>();
		bolt.m_startTile	= startTile;
		bolt.m_targetTile	= targetTile;
		return bolt;
	}

	public void delayRemoveEffect( float fTime )
	{
		StartCoroutine( removeEffect( fTime ) );
	}

	private IEnumerator removeEffect( float fTime )
	{
		yield return new WaitForSeconds( fTime );
		if( m_targetTile != null )
		{
			m_targetTile.m_bUseProp5Complete	= true;
		}
		Destroy( gameObject );
	}
}
