/*
 * Names two DOF camera setting modes: Classic is 0, Real is 1.
 */
namespace BeautifyEffect
{
	public enum BEAUTIFY_DOF_CAMERA_SETTINGS
	{
		Classic,
		Real
	}
}
