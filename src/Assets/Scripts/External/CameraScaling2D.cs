/*
 * Fits the camera's field of view to the screen's aspect ratio. When useSafeArea is set, it also
 * shifts the camera and widens the view for the device safe area. The work reruns only when the
 * aspect ratio changes.
 */
using UnityEngine;

public class CameraScaling2D : MonoBehaviour
{
    #region Variables
    [SerializeField] private Vector3 basePos = Vector3.zero;
    [SerializeField] private float baseScaling = 53.5f;
    public bool useSafeArea;

    private Camera cam = null;
    private float oldRatio = 0f;
    #endregion

    #region Built-In
    protected void OnValidate()
    {
        ScaleByResolution();
    }

    protected void Update()
    {
        ScaleByResolution();
    }
	#endregion

	#region Private
	private void ScaleByResolution()
	{
		if (cam == null)
			cam = GetComponent<Camera>();
		if (cam.aspect == oldRatio)
			return;
		oldRatio = cam.aspect;
		if (cam.aspect >= 1.77f) cam.fieldOfView = baseScaling;
		else
		{
            float diff = (1.77f - cam.aspect);
			// Example: baseScaling 53.5 and aspect 1.5 give 53.0 + 0.27 × 30.5 ≈ 61.2, so narrower
			// screens see wider.
			cam.fieldOfView = baseScaling - 0.5f + diff * 30.5f;
		}

		if (useSafeArea)
		{
			Vector2 center = new Vector2(Screen.width / 2, Screen.height / 2);
			if (Screen.safeArea.center != center)
			{
				// The offset is scaled by camera height: with basePos.y 1000, a safe area centred
				// 20 pixels to the right moves the camera 20 units left.
				transform.position = new Vector3(-(Screen.safeArea.center.x - center.x) * (basePos.y / 1000) + basePos.x, basePos.y, -(Screen.safeArea.center.y - center.y) * (basePos.y / 1000) + basePos.z);
			}
			else
			{
				transform.position = new Vector3(basePos.x, basePos.y, basePos.z);
			}

			if (Screen.safeArea.height < Screen.safeArea.yMax)
			{
				// Example: yMax 2000 and height 1900 add 100 / 2000 × 50 = 2.5 degrees.
				cam.fieldOfView += (float)(Screen.safeArea.yMax - Screen.safeArea.height) / Screen.safeArea.yMax * 50f;
			}
		}
		else
			transform.position = new Vector3(basePos.x, basePos.y, basePos.z);
	}
    #endregion
}
