/*
 * Shows one legendary card offer in the shop with its price and a buy button. RefreshBuyBtn
 * decides if the button is usable, and OnBuy asks for confirmation, disables the button while the
 * purchase runs, and checks it again when the purchase ends.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LegendaryOfferInShopPrefab : MonoBehaviour
{
	[SerializeField] private CardUIPrefab cardUI = null;
	[SerializeField] private TextMeshProUGUI priceText = null;

	[SerializeField] private Button buyBtn = null;
	[SerializeField] private TextMeshProUGUI buyBtnText = null;

	private LegendaryOfferCard offer;


	public void SetOffer(LegendaryOfferCard o)
	{
		offer = o;

		Refresh();
	}

	private void Refresh()
	{
		cardUI.SetCard(offer.Card, offer.Level, offer.State);

		priceText.text = TextUtils.GetCleanNumber(offer.CostInCredits);

		RefreshBuyBtn();
	}

	public void OnBuy()
	{
		GenericPopupView.Instance.Show(T._("Buy {0}?", offer.Card.Name), T._("Do you really want to buy {0} for {1} credits?", "<font=\"KOMIKAX_\">" + offer.Card.Name + "</font>", offer.CostInCredits),
		delegate
		{
			// Disabled before the request so the offer cannot be bought twice while waiting.
			buyBtn.interactable = false;

			ShopMng.Instance.BuyLegendaryOffer(offer.ID,
			delegate (List<Reward> rewards)
			{
				RewardsView.Instance.ShowRewards(rewards);

				RefreshBuyBtn();
			},
			delegate
			{
				// On failure the button is enabled, then checked again, which can turn it off
				// again.
				buyBtn.interactable = true;

				RefreshBuyBtn();
			});
		}, null);
	}

	public void ShowInfos()
	{
		InfoCardView.Instance.ShowCardInfos(offer.Card, "#infos", offer.Level, offer.State);
	}

	private void RefreshBuyBtn()
	{
		// Usable only when the offer is not bought yet and is affordable: with a cost of 500 and
		// 300 credits it stays disabled.
		buyBtn.interactable = !ShopMng.Instance.AlreadyBoughtLDs.Contains(offer.ID);

		if (offer.CostInCredits > PlayerMng.Instance.Player.Credits)
		{
			buyBtn.interactable = false;
		}

		buyBtnText.text = ShopMng.Instance.AlreadyBoughtLDs.Contains(offer.ID) ? T._("Bought") : T._("Buy");
	}
}
