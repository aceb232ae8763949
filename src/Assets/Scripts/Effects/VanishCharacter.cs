/*
 * Each frame, raises a material float exponentially with the angle between the main camera's and
 * this object's forward directions, capped at 1.6.
 */
using UnityEngine;

public class VanishCharacter : MonoBehaviour
{
    #region Variables
    [SerializeField] private Renderer cardRenderer = null;
    private float vanishIntensity = 0f;
    #endregion

    #region Built-In
    private void Update()
    {
        // Example: 0 degrees gives 0.15 and 10 degrees about 0.78; from roughly 14.3 degrees on,
        // the cap applies.
        vanishIntensity = 0.15f * Mathf.Pow(1.18f, Vector3.Angle(Camera.main.transform.forward, transform.forward));

        if (vanishIntensity > 1.6f)
            vanishIntensity = 1.6f;

        cardRenderer.materials[2].SetFloat("_DecoloIntensityCharacter", vanishIntensity);
    }
    #endregion
}
