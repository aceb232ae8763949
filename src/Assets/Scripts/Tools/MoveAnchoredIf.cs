/*
 * On enable, moves this object's RectTransform to newAnchoredPosition when ifDesktop is set and
 * the app runs neither on a mobile platform nor as a WebGL player. In every other case the
 * laid-out position is kept.
 */
using UnityEngine;

public class MoveAnchoredIf : MonoBehaviour
{
    [SerializeField]
    private bool ifWebGL = false;
    [SerializeField]
    private bool ifMobile = false;
    [SerializeField]
    private bool ifDesktop = false;

    [SerializeField]
    private Vector2 newAnchoredPosition;

    #region Monobehavior Callbacks
    public void OnEnable()
    {
        if (ifDesktop && !Application.isMobilePlatform && Application.platform != RuntimePlatform.WebGLPlayer)
        {
            Move();
        }
    }
    #endregion
    #region Helpers

    private void Move()
    {
        // The object must carry a RectTransform.
        RectTransform rt = GetComponent<RectTransform>();
        rt.anchoredPosition = newAnchoredPosition;
    }

    #endregion
}
