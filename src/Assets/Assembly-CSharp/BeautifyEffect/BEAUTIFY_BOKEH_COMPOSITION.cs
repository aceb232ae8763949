/*
 * Names two bokeh composition modes: Integrated is 0, Separated is 1.
 */
namespace BeautifyEffect
{
	public enum BEAUTIFY_BOKEH_COMPOSITION
	{
		Integrated,
		Separated
	}
}
