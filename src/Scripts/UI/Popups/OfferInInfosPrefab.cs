/*
 * Shows one market offer inside the card info view. SetOffer stores the offer, and Refresh fills
 * in power, damage, stars, state icon, price and seller. OnBuy asks for confirmation and, after a
 * successful purchase, refreshes the info view, reloads the player and destroys this row. OnClick
 * shows the offer's card, level and state in the info view.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class OfferInInfosPrefab : MonoBehaviour
{
    [Header("Infos")]
    [SerializeField] TextMeshProUGUI powerText = null;
    [SerializeField] TextMeshProUGUI damagesText = null;
    [SerializeField] Image stateImg = null;
    [SerializeField] Transform starLayout = null;
    [SerializeField] TextMeshProUGUI priceText = null;
    [SerializeField] TextMeshProUGUI sellerText = null;

    MarketOffer offer = null;

    public void SetOffer(MarketOffer o)
    {
        offer = o;
        Refresh();
    }

    void Refresh()
    {
        powerText.text = offer.GetEvo().Power.ToString();
        damagesText.text = offer.GetEvo().Damages.ToString();

        // Stars are numbered from 1. Those up to offer.Level get the lit sprite, those up to
        // Card.LevelMax get the off sprite, and the rest are hidden. For example, Level 2 and
        // LevelMax 4 with five star objects give lit, lit, off, off, hidden.
        int i = 1;
        foreach (Transform star in starLayout)
        {
            if (offer.Level >= i)
            {
                star.gameObject.SetActive(true);
                star.GetComponent<Image>().sprite = CommonAssetsMng.Instance.GetStarSprite(offer.Card.Rarity, offer.State);
            }
            else if (offer.Card.LevelMax >= i)
            {
                star.gameObject.SetActive(true);
                star.GetComponent<Image>().sprite = CommonAssetsMng.Instance.GetStarOffSprite();
            }
            else
            {
                star.gameObject.SetActive(false);
            }
            i++;
        }

        stateImg.sprite = CommonAssetsMng.Instance.GetStateIcon(offer.Card.Rarity, offer.State, offer.Card.IsMeteora, offer.Card.IsLeader, offer.Card.IsOculus, offer.Card.IsNoel, offer.Card.IsMiss);
        priceText.text = TextUtils.GetCleanNumber(offer.Price);
        sellerText.text = T._("Sold by") + "\n" + offer.Seller.Name;
    }

    public void OnBuy()
    {
        GenericPopupView.Instance.Show(T._("Buy {0}?", new object[] { offer.Card.Name }),
            T._("Do you really want to buy {0} for {1} valleno?", new object[] { "<font=\"KOMIKAX_\">" + offer.Card.Name + "</font>", offer.Price }), delegate
            {
                MarketHandler.BuyOffer(offer, delegate
                {
                    SoundMng.Instance.PlaySFX("slotmachine_bet_plus");
                    GenericPopupView.Instance.Show(T._("Success!"), T._("You bought {0} for {1} valleno", new object[] { offer.Card.Name, offer.Price }));
                    InfoCardView.Instance.RefreshMissingEffect();
                    // Currencies are refreshed only after the player reload finishes, so they show
                    // the balance after the purchase.
                    PlayerMng.Instance.LoadPlayer(InfoCardView.Instance.gameObject, delegate
                    {
                        InfoCardView.Instance.RefreshCurrencies();
                    });
                    // The row is destroyed right after the reload is requested. The reload
                    // callback uses only InfoCardView, not this object.
                    Destroy(gameObject);
                });
            });
    }

    public void OnClick()
    {
        InfoCardView.Instance.SetCard(offer.Card, offer.Level, offer.State);
    }
}
