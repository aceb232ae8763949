using UnityEngine;

public class FillSprite : MonoBehaviour
{
    /// <summary>
    /// The amount of this cache (percentage bounded to 100).
    /// </summary>
    [SerializeField, Range(0,1)]
    private float fillAmount;

    /// <summary>
    /// The minimal fill amount below 0.
    /// </summary>
    [SerializeField]
    private float minFillCap;

    /// <summary>
    /// The maximum fill amount above 1.
    /// </summary>
    [SerializeField]
    private float maxFillCap;

    public float FillAmount {
        get { return fillAmount; }
        set {
            // Setting through the property pushes the value to the shader. Writing the field
            // directly does not.
            fillAmount = value;
            RefreshFilling();
        }
    }

    /// <summary>
    /// Refresh the filling value in the shader
    /// </summary>
    private void RefreshFilling() {

        // Renderer.material gives this renderer its own material instance, so other objects
        // sharing the material are unaffected.
        this.GetComponent<Renderer>().material.SetFloat("_FillRange", GetRealFillAmount());
    }

    /// <summary>
    /// Computes the pseudo-fill amount according to min and max filling's cap.
    /// </summary>
    /// <returns></returns>
    private float GetRealFillAmount() {

        // With min -0.2, max 1.2 and fill 0.5, the result is -0.2 + 1.4 × 0.5 = 0.5. Fill 0 gives
        // -0.2 and fill 1 gives 1.2.
        float range = maxFillCap - minFillCap;

        return minFillCap + (range * fillAmount);
    }
}
