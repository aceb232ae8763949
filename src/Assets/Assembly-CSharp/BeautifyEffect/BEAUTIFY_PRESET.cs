/*
 * Preset levels run from 10 to 40 in steps of ten; Custom is 999.
 */
namespace BeautifyEffect
{
	public enum BEAUTIFY_PRESET
	{
		Soft = 10,
		Medium = 20,
		Strong = 30,
		Exaggerated = 40,
		Custom = 999
	}
}
