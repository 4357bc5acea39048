using UnityEngine;

/// <summary>
/// A position handed to a tween callback.
/// </summary>
public class TILEPOINT
{
	public Vector3 pos;
}
