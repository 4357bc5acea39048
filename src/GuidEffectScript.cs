/*
 * Plays guide particle effects driven by animator events. runAnimationEvent parses a string such
 * as "name:1,2;other:3" into effect names mapped to slot indices, then plays each effect at the
 * local position of those m_goElem slots. Each effect is destroyed after 1.5 seconds, and one
 * named effect also raises the guide water on the info panel.
 */
using UnityEngine;
using System.Collections.Generic;

public class GuidEffectScript : MonoBehaviour
{

	public GameObject m_guidInfoPanelGameObj;

	public GameObject[] m_goElem = new GameObject[8];
	//*********************** Animator animation event 函数 ************************/
	public void runAnimationEvent(string strParams)
	{
		CookieLog.Log (strParams);

		Dictionary<string,List<int>> dictEffectPos = new Dictionary<string,List<int>>();
		// Empty segments are skipped; a segment without exactly one colon stops the whole call
		// before anything plays.
		string[] effects = strParams.Split (new char[]{';'});
		for(int i=0;i<effects.Length;i++)
		{
			string strEffect = effects[i];
			if(strEffect == string.Empty)
			{
				continue;
			}
			string[] effect = strEffect.Split (new char[]{':'});
			if(effect.Length!=2)
			{
				CookieLog.Log(strEffect+"---error!!!----runAnimationEvent(string strParams)----");
				return;
			}
			
			string name = effect[0];
			CookieLog.Log (name);
			
			string posStr = effect[1];
			string[] pos = posStr.Split(new char[]{','});

			List<int> list = new List<int>();
			for(int j=0;j<pos.Length;j++)
			{
				string posNum = pos[j];
				if(posNum == string.Empty)
				{
					continue;
				}
				// int.Parse throws on non-numeric text.
				list.Add(int.Parse(posNum));
			}

			// Dictionary.Add throws if an effect name appears twice.
			dictEffectPos.Add(name, list);
		}

		foreach(string key in dictEffectPos.Keys)
		{
			List<int> value = dictEffectPos[key];
			int n = value.Count;
			for(int i=0;i<n;i++)
			{
				// Indices must fall within the eight slots; empty slots are skipped.
				GameObject go = m_goElem[value[i]];
				if(go == null)
				{
					continue;
				}
				
				playEffect(key, go);
			}
		}
	}
	
	private void playEffect(string strEffectName,GameObject posGO)
	{
		// The effect name doubles as the prefab name under prefabs/guideEffects.
		string strPath = "prefabs/guideEffects/" + strEffectName;
		Vector2 localPoint = posGO.transform.localPosition;
		ParticleEffectObj pObj = ParticleEffectObj.playEffect(strPath, localPoint, this.transform);

		pObj.delayDestroyEffect(1.5f);

		if(strEffectName == "Guide_elem2bottle_crush")
		{
			if(m_guidInfoPanelGameObj!=null)
			{
				GuidInfoPanelScript guidInfoPanelScript = m_guidInfoPanelGameObj.GetComponent<GuidInfoPanelScript>();
				guidInfoPanelScript.riseGuideWater();
			}

		}
	}
	
	public void setAnimationClipFlag()
	{
	}
	
	/// <summary>
	/// Forwards to the info panel when one is assigned.
	/// </summary>
	public void resetGuideWater()
	{
		if(m_guidInfoPanelGameObj!=null)
		{
			GuidInfoPanelScript guidInfoPanelScript = m_guidInfoPanelGameObj.GetComponent<GuidInfoPanelScript>();
			guidInfoPanelScript.resetGuideWater();
		}
	}

	public void rePlayEffect()
	{
		CookieLog.Log ("---rePlayEffect---");
	}
}
