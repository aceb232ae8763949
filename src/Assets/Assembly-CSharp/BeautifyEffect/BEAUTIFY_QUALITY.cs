/*
 * Three quality levels: BestQuality is 0, BestPerformance 1, Basic 2.
 */
namespace BeautifyEffect
{
	public enum BEAUTIFY_QUALITY
	{
		BestQuality,
		BestPerformance,
		Basic
	}
}
