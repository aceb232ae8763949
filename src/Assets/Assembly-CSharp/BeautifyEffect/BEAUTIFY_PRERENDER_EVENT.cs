/*
 * Names two prerender events: OnPreCull is 0 and OnPreRender is 1.
 */
namespace BeautifyEffect
{
	public enum BEAUTIFY_PRERENDER_EVENT
	{
		OnPreCull,
		OnPreRender
	}
}
