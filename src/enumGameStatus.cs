/// <summary>
/// The state of the level being played.
/// </summary>
public enum enumGameStatus
{
	STATUS_NULL = 0,			// before play starts
	STATUS_RUNNING,
	STATUS_OVER_MICERUNAWAY,	// a gingerman reached the bottom row
}
