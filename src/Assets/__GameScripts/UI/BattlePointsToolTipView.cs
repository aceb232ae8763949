/*
 * Tooltip popup that shows the player's battle points toward the next level. Show opens the popup
 * and writes current and next-level points, each formatted by GetCleanNumber, then the translated
 * label, giving text of the form "current / next Battle points".
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

using Random = UnityEngine.Random;
using static UnityEngine.Analytics.Analytics;

public class BattlePointsToolTipView : MonoBehaviour
{
    public static BattlePointsToolTipView Instance = default;
    public BattlePointsToolTipView()
    {
        Instance = this;
    }

    [SerializeField]
    private MotionPopup motionPopup = default;
    [SerializeField]
    private TextMeshProUGUI battlePointsText = default;

    public void Show()
    {
        motionPopup.Show();

        // Both values are read from the player when Show is called, so the text stays fixed while
        // the tooltip is open.
        battlePointsText.text = PlayerMng.Instance.Player.CurrentLevelPoints.GetCleanNumber()
                                + " / " + PlayerMng.Instance.Player.NextLevelPoints.GetCleanNumber() + " " + T._($"Battle points");
    }

    public void Hide()
    {
        motionPopup.Hide();
    }
}
