/*
 * Declares one SDK type and a static dispatcher that casts its first parameter to that type and
 * switches on it.
 */
using UnityEngine;

public class SDKManager : MonoBehaviour {

	public enum SDKType{
		DATA_ANALYZE = 0,
	}

	public static void DistributeDispose(object[] _param){
		SDKManager.SDKType _sdkType = (SDKManager.SDKType)_param[0];
		switch (_sdkType) {
			case SDKType.DATA_ANALYZE:{
			}
			break;
		}
	}
}
