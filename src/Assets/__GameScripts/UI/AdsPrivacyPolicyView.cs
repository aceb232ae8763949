/*
 * Shows a popup containing a toggle and resets that toggle to off on every Show. The constructor
 * stores the most recently constructed view in the static Instance so other code can reach it
 * without a reference.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

using Random = UnityEngine.Random;
using static UnityEngine.Analytics.Analytics;

public class AdsPrivacyPolicyView : MonoBehaviour
{
    [SerializeField] private MotionPopup motionPopup = default;
    [SerializeField] private AcuteToggle toggle = default;

    public static AdsPrivacyPolicyView Instance = default;
    public AdsPrivacyPolicyView()
    {
        Instance = this;
    }

    public void Show()
    {
        motionPopup.Show();
        toggle.IsOn = false;
    }

    public void Ok()
    {

    }

    public void OnPrivacyPolicy()
    {
    }
}
