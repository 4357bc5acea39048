using System;
using UnityEngine;

/// <summary>
/// A kind of tile: its tag (also the GameObject's tag) and how it is drawn.
/// </summary>
[Serializable]
public class TileData
{
	public string	Tag;
	public Sprite	Sprite;
	public float	Rotation;
	public bool		FlipHorizontally;
	public bool		FlipVertically;
	public int		OrderInLayer;
}
