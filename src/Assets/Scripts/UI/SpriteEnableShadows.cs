/*
 * Turns on shadow casting for this object's Renderer every time it is enabled, in edit mode as
 * well because of ExecuteInEditMode.
 */
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteInEditMode]
public class SpriteEnableShadows : MonoBehaviour
{
    #region Monobehavior Callbacks
    protected void OnEnable()
    {
        GetComponent<Renderer>().shadowCastingMode = ShadowCastingMode.On;
    }
    #endregion
}
