/*
 * Names three compare styles, valued 0 to 2 in declared order.
 */
namespace BeautifyEffect
{
	public enum BEAUTIFY_COMPARE_STYLE
	{
		FreeAngle,
		VerticalLine,
		SameSide
	}
}
