/*
 * Shows one market card together with its offers, cheapest first, and lets the player buy one.
 * SetCard stores the card, draws it in the edition state chosen in the market filters, adds the
 * played effect when the player owns none, and calls LoadOffers. LoadOffers clears the list, shows
 * the loader and asks MarketHandler for offers; its callback builds one offer line per offer.
 * Buying goes through a confirmation popup and then MarketHandler.BuyOffer, after which ownership,
 * market filters, money and the offer list are refreshed. apiRequestKey holds the pending request
 * so that OnDestroy can cancel it.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public class MarketCardOffersPrefab : MonoBehaviour
{
    [SerializeField]
    private CardPrefab cardPrefab;       // Card prefab

    [SerializeField]
    private GameObject offerLinePrefab;  // Offers lines prefab
    [SerializeField]
    private Transform offersLayout;      // Offers canvas

    [SerializeField]
    private GameObject loader;           // Loader gameobject

    [SerializeField]
    private TextMeshProUGUI noOffersText; // "There is no offers" text

    private CardInMarket cardInMarket;   // Current market card
    /// <summary>
    /// Key of the pending offers request; -1 until LoadOffers first runs, and replaced by each new
    /// request.
    /// </summary>
    private long apiRequestKey = -1;

    /// <summary>
    /// Load the current market card and offers
    /// </summary>
    /// <param name="c">Current card in market</param>
    public void SetCard(CardInMarket c)
    {
        cardInMarket = c;

        // When the home scene exists, the card is drawn in the state required by the selected
        // edition filter; otherwise it uses the card's own state.
        cardPrefab.SetCard(c, c.Level, (HomeScene.Instance != null) ? HomeScene.Instance.MarketView.FiltersUI.GetEditionStateRequired(HomeScene.Instance.MarketView.FiltersUI.EditionIndex) : c.State);
        RefreshMissingEffect();
        cardPrefab.OnClickCb = OnCardClick;

        LoadOffers();
    }

    private void OnDestroy()
    {
        // Cancels the last offers request so that its callback does not run after this object is
        // gone.
        API.CancelAPIRequest(apiRequestKey);
    }

    /// <summary>
    /// Load offers for cardInMarket
    /// </summary>
    private void LoadOffers()
    {
        ClearOffers();

        noOffersText.gameObject.SetActive(false);
        loader.SetActive(true);

        // The edition filter's state is sent with the request; an empty filter state, or no home
        // scene, is sent as "all".
        apiRequestKey = MarketHandler.LoadOffers(cardInMarket, (List<MarketOffer> offers) =>
        {
            // Check if already destroyed
            if (this == null || gameObject == null)
                return;

            if (cardInMarket == null)
                return;

            // Drops a response that belongs to another card, such as one requested before SetCard
            // was called again; only the first offer's card ID is compared.
            if (offers.Count > 0 && offers[0].Card.ID != cardInMarket.ID)
                return;

            loader.SetActive(false);

            // An empty result shows the no-offers text, and SetOffers then adds no lines.
            if (offers.Count < 1)
            {
                noOffersText.gameObject.SetActive(true);
            }

            SetOffers(offers);
        }, 0, 5,
            (HomeScene.Instance != null) ? HomeScene.Instance.MarketView.FiltersUI.GetEditionStateRequired(HomeScene.Instance.MarketView.FiltersUI.EditionIndex).Equals("") ? "all" : HomeScene.Instance.MarketView.FiltersUI.GetEditionStateRequired(HomeScene.Instance.MarketView.FiltersUI.EditionIndex)
        : "all");
    }

    /// <summary>
    /// Display offers for cardInMarket
    /// </summary>
    /// <param name="offers">Offers</param>
    private void SetOffers(List<MarketOffer> offers)
    {
        // Order by price
        offers = offers.OrderBy(o => o.Price).ToList();

        // Each offer gets a line under offersLayout, wired to OnClickOnOffer so that its buy
        // button opens the purchase confirmation.
        foreach (MarketOffer o in offers)
        {
            GameObject offer = Instantiate(offerLinePrefab, offersLayout, false);
            if (offer != null)
            {
                offer.GetComponent<OfferInMarketPrefab>().SetOffer(o, OnClickOnOffer);
                offer.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Refresh missing effect on card
    /// </summary>
    private void RefreshMissingEffect()
    {
        // A card that is absent from the collection, or has zero or fewer owned copies, gets the
        // played effect; owning at least one copy cancels it.
        if (!CardsDB.Instance.CollectionCards.ContainsKey(cardInMarket.ID) || CardsDB.Instance.CollectionCards[cardInMarket.ID].CollectionData.TotalOwned <= 0)
        {
            cardPrefab.ForcePlayedEffect();
        }
        else
        {
            cardPrefab.CancelPlayedEffect();
        }
    }

    /// <summary>
    /// Remove all offers
    /// </summary>
    private void ClearOffers()
    {
        // Destroy takes effect at the end of the frame, so the children can still be enumerated
        // while they are being marked for removal.
        foreach (Transform offer in offersLayout.transform)
        {
            Destroy(offer.gameObject);
        }
    }

    /// <summary>
    /// On click on buy btn for an offer
    /// </summary>
    /// <param name="offer"></param>
    private void OnClickOnOffer(OfferInMarketPrefab offer)
    {
        // The confirmation wraps the card name in a font tag; the purchase starts only if the
        // player confirms.
        GenericPopupView.Instance.Show(T._("Buy {0}?", offer.Offer.Card.Name), T._("Do you really want to buy {0} for {1} valleno?", "<font=\"KOMIKAX_\">" + offer.Offer.Card.Name + "</font>", offer.Offer.Price), () =>
        {
            MarketHandler.BuyOffer(offer.Offer, () =>
            {
                // Sound
                SoundMng.Instance.PlaySFX("slotmachine_bet_plus");

                GenericPopupView.Instance.Show(T._("Success!"), T._("You bought {0} for {1} valleno", offer.Offer.Card.Name, offer.Offer.Price));
                // After a purchase the player may now own the card, so the played effect is
                // evaluated again.
                RefreshMissingEffect();

                if (HomeScene.Instance != null && HomeScene.Instance.MarketView != null)
                    HomeScene.Instance.MarketView.ApplyFilters();

                // Refreh money
                PlayerMng.Instance.LoadPlayer((HomeScene.Instance != null && HomeScene.Instance.MarketView != null) ? HomeScene.Instance.MarketView.gameObject : gameObject, () =>
                {
                    if (HomeScene.Instance != null && HomeScene.Instance.MarketView != null)
                        HomeScene.Instance.MarketView.RefreshMoney();
                });

                // Reloads the offers so that the bought offer no longer appears.
                LoadOffers();
            });
        });
    }


    /// <summary>
    /// Clicks on orders btn to display all offers in fullscreen
    /// </summary>
    public void OnOffersBtn()
    {
        SalesPopupView.Instance.Show(cardInMarket);
    }

    /// <summary>
    /// Click on card
    /// </summary>
    /// <param name="cP">Card</param>
    public void OnCardClick(CardPrefab cP)
    {
        InfoCardView.Instance.ShowCardInfos(cP.Card);
    }
}
