/*
 * On enable, gives the Canvas on this object the main camera as its world camera if none is set;
 * an existing camera is kept.
 */
using UnityEngine;

public class AttachCamera : MonoBehaviour
{
    #region Variables
    private Canvas canvas = null;
    #endregion

    #region Built-In
    protected void OnEnable()
	{
		CheckAttachedCamera();
	}
	#endregion

	#region Public
	public void CheckAttachedCamera()
    {
        LoadCanvas();

		if (canvas.worldCamera == null)
			canvas.worldCamera = Camera.main;
	}
    #endregion

    #region Private
    private void LoadCanvas()
    {
        if (canvas == null)
            canvas = GetComponent<Canvas>();
    }
    #endregion
}
