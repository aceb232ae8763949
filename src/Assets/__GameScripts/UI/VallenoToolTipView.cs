/*
 * Tooltip popup that shows the player's Valleno balance and can offer to open the market. The
 * action button appears only inside the home scene while the market view is inactive. OnAction
 * checks the same condition, so a press opens the market and closes the tooltip, and otherwise
 * does nothing.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

using Random = UnityEngine.Random;
using static UnityEngine.Analytics.Analytics;

public class VallenoToolTipView : MonoBehaviour
{
    public static VallenoToolTipView Instance = default;
    public VallenoToolTipView()
    {
        Instance = this;
    }

    [SerializeField]
    private MotionPopup motionPopup = default;
    [SerializeField]
    private TextMeshProUGUI vallenoText = default;
    [SerializeField]
    private GameObject buttonAction = default;
    [SerializeField]
    private TextMeshProUGUI actionText = default;

    public void Show()
    {
        motionPopup.Show();

        vallenoText.text = PlayerMng.Instance.Player.Valleno.GetCleanNumber();

        // Hidden both outside the home scene and while the market is already open.
        buttonAction.SetActive(HomeScene.Instance != null && !HomeScene.Instance.MarketView.gameObject.activeSelf);
        if(HomeScene.Instance != null && !HomeScene.Instance.MarketView.gameObject.activeSelf)
        {
            actionText.text = T._($"Open the market");
        }
    }

    public void Hide()
    {
        motionPopup.Hide();
    }

    public void OnAction()
    {
        // Checked again at press time because the market could have opened after Show.
        if (HomeScene.Instance != null && !HomeScene.Instance.MarketView.gameObject.activeSelf)
        {
            HomeScene.Instance.OnMarket();
            Hide();
        }
    }
}
