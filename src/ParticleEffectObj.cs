using UnityEngine;
using System.Collections;

/// <summary>
/// A board effect: the prefab under prefabs/effects named after the effect type (without its
/// EnumPSEffectType_ prefix), shown at a tile or a point under the level's effect folder until it is removed.
/// </summary>
public class ParticleEffectObj : MonoBehaviour {

	private const string EFFECT_TYPE_PREFIX	= "EnumPSEffectType_";

	public static ParticleEffectObj CreateAndShow( Tile tile, enumParticleEffectType enumType )
	{
		return CreateAndShow( (Vector2)tile.transform.position, enumType );
	}

	public static ParticleEffectObj CreateAndShow( Vector2 pos, enumParticleEffectType enumType )
	{
		string strName	= enumType.ToString().Substring( EFFECT_TYPE_PREFIX.Length );
		Transform parent	= LevelDataMapUtil.instance.m_objEffectDir.transform;
		GameObject go	= Instantiate( Resources.Load<GameObject>( "prefabs/effects/" + strName ) );
		go.transform.SetParent( parent );
		go.transform.position	= new Vector3( pos.x, pos.y, 0 );
		return go.GetComponent<ParticleEffectObj>();
	}

	// Plays a prefab at a local position under the parent (the guide's effects).
	public static ParticleEffectObj playEffect( string strResPath, Vector2 localPos, Transform parent )
	{
		GameObject go	= Instantiate( Resources.Load<GameObject>( strResPath ) );
		go.transform.SetParent( parent, false );
		go.transform.localPosition	= localPos;
		return go.GetComponent<ParticleEffectObj>();
	}

	public GameObject getEffectGO()
	{
		return gameObject;
	}

	public void delayRemoveEffect( float fTime )
	{
		StartCoroutine( removeEffect( fTime ) );
	}

	public void delayDestroyEffect( float fTime )
	{
		StartCoroutine( removeEffect( fTime ) );
	}

	private IEnumerator removeEffect( float fTime )
	{
		yield return new WaitForSeconds( fTime );
		Destroy( gameObject );
	}
}
