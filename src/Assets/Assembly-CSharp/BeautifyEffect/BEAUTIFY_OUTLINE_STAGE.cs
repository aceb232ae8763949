/*
 * Names two outline stages: BeforeBloom is 0 and AfterBloom is 10.
 */
namespace BeautifyEffect
{
	public enum BEAUTIFY_OUTLINE_STAGE
	{
		BeforeBloom,
		AfterBloom = 10
	}
}
