/*
 * Delegate type that takes the current focus distance and returns a float.
 */
namespace BeautifyEffect
{
	public delegate float OnBeforeFocusEvent(float currentFocusDistance);
}
