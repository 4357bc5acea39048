/// <summary>
/// The way elements fall through a cell: top to bottom, bottom to top, left to right, right to left.
/// </summary>
public enum enumDropDir
{
	DropDir_NULL = 0,
	DropDir_TB,
	DropDir_BT,
	DropDir_LR,
	DropDir_RL,
}
