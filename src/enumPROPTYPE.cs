/// <summary>
/// The special piece an element is, or becomes when it is removed.
/// </summary>
public enum enumPROPTYPE
{
	PropType_NULL = 0,
	PropType_FISH,
	PropType_4V,
	PropType_4H,
	PropType_T,
	PropType_5,
	PropType_2T,		// a T bomb's second blast
}
