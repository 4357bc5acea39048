/// <summary>
/// A cell next to a growing blocker and how many of that blocker's tiles touch it.
/// </summary>
public class JOINTINFO
{
	public int nKey;
	public int nJointValue;
}
