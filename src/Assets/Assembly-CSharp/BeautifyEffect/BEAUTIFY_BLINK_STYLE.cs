/*
 * Names two blink styles, Cutscene and Human, as selectable options.
 */
namespace BeautifyEffect
{
	public enum BEAUTIFY_BLINK_STYLE
	{
		Cutscene,
		Human
	}
}
