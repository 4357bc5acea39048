/// <summary>
/// The state of the level being played.
/// </summary>
public enum enumGameStatus
{
	STATUS_NULL = 0,			// before play starts
	STATUS_RUNNING,
	STATUS_OVER_MICERUNAWAY,	// a gingerman reached the bottom row
	STATUS_PASS,				// the goals are met: the moves left turn into specials that fire
	STATUS_OVER_PASS,			// the level complete panel is up
	STATUS_OVER_OUTMOVE,		// the out-of-moves panel is up
}
