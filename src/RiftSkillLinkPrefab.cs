/*
 * Draws a link between two tree skills as a gradient running from the first skill's colour to the
 * second's, and flashes a lightning effect at random intervals while enabled. OnEnable starts
 * ShowLightning, which reschedules itself after each one-second flash. Every delayed call is tied
 * to this GameObject, so OnDisable's LeanTween.cancel stops the loop. The two skill IDs are
 * serialized per link and exposed read-only.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// // RIFT SKILL LINK - BEFORE AN AFTER
/// </summary>
public class RiftSkillLinkPrefab : MonoBehaviour {
    #region VARIABLES
    [SerializeField] private int beforeSkillID = 0;
    [SerializeField] private int afterSkillID = 0;
    [SerializeField] private UnityEngine.UI.Extensions.Gradient2 gradient;
    [SerializeField] private Image leftNodeImg;
    [SerializeField] private Image rightNodeImg;
    [SerializeField] private GameObject lightningFX;
    #endregion
    #region SETTERS
    public int BeforeSkillID { get { return beforeSkillID; } }
    public int AfterSkillID { get { return afterSkillID; } }
    #endregion

    protected void OnEnable() {
        ShowLightning();
    }
    private void ShowLightning() {
        if (lightningFX == null)
            return;

        // Cancelling this GameObject's pending calls first keeps a re-enable from starting a
        // second loop beside the first.
        LeanTween.cancel(gameObject);
        lightningFX.SetActive(false);
        if(this != null && gameObject != null && lightningFX != null) {
            // Waits 2 to 20 s, shows the effect for 1 s, hides it, then calls ShowLightning again
            // to schedule the next flash.
            LeanTween.delayedCall(gameObject, UnityEngine.Random.Range(2f, 20f), () => { 
                lightningFX.SetActive(true); 
                LeanTween.delayedCall(gameObject, 1f, () => { 
                    lightningFX.SetActive(false);
                    ShowLightning();
                });
            });
        }
    }
    protected void OnDisable() {
        LeanTween.cancel(gameObject);
    }

    #region VIEW MANAGEMENTS
    /// <summary>
    /// Builds a two-key gradient, before colour at time 0 and after colour at time 1, fully opaque
    /// at both ends. The optional end-node images are tinted to match.
    /// </summary>
    public void SetColors(Color beforeColor, Color afterColor) {
        var colorKeys = new GradientColorKey[2];
        var alphaKeys = new GradientAlphaKey[2];

        colorKeys[0].color = beforeColor;
        colorKeys[0].time = 0;

        colorKeys[1].color = afterColor;
        colorKeys[1].time = 1;

        alphaKeys[0].alpha = 1;
        alphaKeys[0].time = 0;

        alphaKeys[1].alpha = 1;
        alphaKeys[1].time = 1;

        var gradientColor = new Gradient();
        gradientColor.SetKeys(colorKeys, alphaKeys);

        gradient.EffectGradient = gradientColor;

        if (leftNodeImg != null)
            leftNodeImg.color = beforeColor;

        if (rightNodeImg != null)
            rightNodeImg.color = afterColor;
    }
    #endregion
}
