/// <summary>
/// A diagonal step of a falling element, from the cell it leaves to the cell it takes.
/// </summary>
public class Across
{
	public Grid startGrid;
	public Grid endGrid;
}
