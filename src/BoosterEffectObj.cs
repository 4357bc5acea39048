using UnityEngine;
using System.Collections;

/// <summary>
/// The spotlight shown where a booster is used: the prefab prefabs/effects/<booster key>, removed after its
/// time.
/// </summary>
public class BoosterEffectObj : MonoBehaviour {

	private const float SHOW_TIME	= 1.0f;

	public static BoosterEffectObj CreateAndShow( Vector3 pos, string strGameItemKey )
	{
		GameObject go	= Instantiate( Resources.Load<GameObject>( "prefabs/effects/" + strGameItemKey ) );
		go.transform.SetParent( LevelDataMapUtil.instance.m_objEffectDir.transform );
		go.transform.position	= pos;
		return go.GetComponent<BoosterEffectObj>();
	}

	void Start()
	{
		StartCoroutine( removeEffect() );
	}

	private IEnumerator removeEffect()
	{
		yield return new WaitForSeconds( SHOW_TIME );
		Destroy( gameObject );
	}
}
