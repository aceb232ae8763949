/*
 * Tooltip popup that shows the player's credit balance and can offer a shortcut into the shop.
 * Show and OnAction test the same two conditions in the same order: whether a HomeScene exists,
 * and whether its shop view is active. Because of this the button label always matches what a
 * press will do. Outside the home scene the button is hidden and OnAction does nothing.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

using Random = UnityEngine.Random;
using static UnityEngine.Analytics.Analytics;

public class CreditsToolTipView : MonoBehaviour
{
    public static CreditsToolTipView Instance = default;
    public CreditsToolTipView()
    {
        Instance = this;
    }

    [SerializeField]
    private MotionPopup motionPopup = default;
    [SerializeField]
    private TextMeshProUGUI creditsText = default;
    [SerializeField]
    private GameObject buttonAction = default;
    [SerializeField]
    private TextMeshProUGUI actionText = default;

    public void Show()
    {
        motionPopup.Show();

        creditsText.text = PlayerMng.Instance.Player.Credits.GetCleanNumber();

        // The action button is shown only inside the home scene, where the shop can be reached.
        buttonAction.SetActive(HomeScene.Instance != null);
        if (HomeScene.Instance != null)
        {
            // If the shop is already open, the button offers the credits offers; otherwise it
            // offers to open the shop. OnAction branches on the same test.
            if (HomeScene.Instance.ShopView.gameObject.activeSelf)
            {
                actionText.text = T._($"Credits offers");
            }
            else
            {
                actionText.text = T._($"Open the shop");
            }
        }
    }

    public void Hide()
    {
        motionPopup.Hide();
    }

    public void OnAction()
    {
        if (HomeScene.Instance != null)
        {
            if (HomeScene.Instance.ShopView.gameObject.activeSelf)
            {
                HomeScene.Instance.ShopView.OnCreditsOffers();
            }
            else
            {
                HomeScene.Instance.OnShop();
            }
            // The tooltip closes only when an action ran; outside the home scene a press leaves it
            // open.
            Hide();
        }
    }
}
