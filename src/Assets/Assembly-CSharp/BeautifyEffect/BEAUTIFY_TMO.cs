/*
 * Names three TMO choices with values: Linear is 0, ACES 10, AGX 20.
 */
namespace BeautifyEffect
{
	public enum BEAUTIFY_TMO
	{
		Linear,
		ACES = 10,
		AGX = 20
	}
}
