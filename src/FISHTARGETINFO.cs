using UnityEngine;

/// <summary>
/// Where a flying fish lands, and whether it carries jam there.
/// </summary>
public class FISHTARGETINFO
{
	public Vector3 pos;
	public bool bJamFish;
}
