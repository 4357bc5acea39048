/// <summary>
/// Which diagonal a blocked element tries first.
/// </summary>
public enum enumCheckDropType
{
	CheckDropType_LEFT = 0,
	CheckDropType_RIGHT,
}
