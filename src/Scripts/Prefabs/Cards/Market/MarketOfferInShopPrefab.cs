/*
 * Shows a single market offer in the shop with its card, its formatted price and a buy button that
 * is usable only when the player can afford it. OnBuy asks for confirmation and disables the
 * button while MarketHandler.BuyOffer runs. On success it removes this entry and updates the
 * shop's offer count and money; on failure it enables the button again.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MarketOfferInShopPrefab : MonoBehaviour
{
    [SerializeField]
    private CardUIPrefab cardUI;
    [SerializeField]
    private TextMeshProUGUI priceText;
    [SerializeField]
    private Button buyBtn;

    private MarketOffer offer;

    /// <summary>
    /// Set market offer
    /// </summary>
    /// <param name="o">Offer</param>
    public void SetOffer(MarketOffer o)
    {
        offer = o;

        Refresh();
    }

    /// <summary>
    /// Refresh prefab 
    /// </summary>
    private void Refresh()
    {
        cardUI.SetCard(offer.Card, offer.Level, offer.State);
        priceText.text = TextUtils.GetCleanNumber(offer.Price);

        // Enabled when the price is at most the player's valleno: a price of 500 with 500 valleno
        // leaves it enabled, and with 499 valleno disables it.
        buyBtn.interactable = (offer.Price <= PlayerMng.Instance.Player.Valleno);
    }

    /// <summary>
    /// On buy offer
    /// </summary>
    public void OnBuy()
    {
        GenericPopupView.Instance.Show(T._("Buy {0}?", offer.Card.Name), T._("Do you really want to buy {0} for {1} valleno?", "<font=\"KOMIKAX_\">" + offer.Card.Name + "</font>", offer.Price), () =>
        {
            // Disabled during the request so that repeated clicks cannot buy the same offer twice.
            buyBtn.interactable = false;
            MarketHandler.BuyOffer(offer, () =>
            {
                // Sound
                SoundMng.Instance.PlaySFX("slotmachine_bet_plus");

                Destroy(gameObject);
                if (HomeScene.Instance != null && HomeScene.Instance.ShopView != null)
                {
                    HomeScene.Instance.ShopView.NumberOfCardsOffers--;
                    HomeScene.Instance.ShopView.RefreshMoney();
                }
            }, () =>
            {
                buyBtn.interactable = true;
            });
        });
    }

    /// <summary>
    /// Show info
    /// </summary>
    public void ShowInfos()
    {
        // Expects the offer's card ID to be a key in the collection, and shows that entry with the
        // offer's own level and state.
        InfoCardView.Instance.ShowCardInfos(CardsDB.Instance.CollectionCards[offer.Card.ID], "#infos", offer.Level, offer.State);
    }
}
