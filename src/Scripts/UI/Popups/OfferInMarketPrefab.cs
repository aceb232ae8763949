/*
 * Renders one market listing row with stars, a state icon, the price, a seller line, and the
 * evolution's power, damage and ability text. SetOffer stores the offer, the click callback and
 * whether the row lists the player's own sale, then calls Refresh. OnClick hands this row back to
 * the caller.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class OfferInMarketPrefab : MonoBehaviour
{
    /// <summary>
    /// Lets the click callback read the offer from the row it receives.
    /// </summary>
    public MarketOffer Offer
    {
        get
        {
            return offer;
        }
    }

    [Header("Elements")]
    [SerializeField] TextMeshProUGUI priceText = null;
    [SerializeField] TextMeshProUGUI sellerText = null;
    [SerializeField] Image stateImg = null;
    [SerializeField] Transform starLayout = null;
    [SerializeField] TextMeshProUGUI powerText = null;
    [SerializeField] TextMeshProUGUI damagesText = null;
    [SerializeField] TextMeshProUGUI abilityText = null;

    Action<OfferInMarketPrefab> onClickCb = null;

    MarketOffer offer = null;
    bool isMySale = false;

    public void SetOffer(MarketOffer o, Action<OfferInMarketPrefab> onCardClicked, bool mySale = false)
    {
        offer = o;
        onClickCb = onCardClicked;
        isMySale = mySale;
        Refresh();
    }

    void Refresh()
    {
        int i = 1;
        // Uses the same 1-based star rule as the info row: lit up to Level, off up to LevelMax,
        // hidden beyond that.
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

        // For the player's own sale, the Seller field names who the sale is for. An ID of 0 shows
        // the localized "Sold to public" label, and any other ID shows that player's name.
        if (isMySale)
        {
            if (offer.Seller.ID == 0)
            {
                sellerText.text = T._("Sold to public");
            }
            else
            {
                sellerText.text = T._("Sold to") + " " + offer.Seller.Name;
            }
        }
        else
        {
            sellerText.text = T._("Sold by") + " " + offer.Seller.Name;
        }
        powerText.text = offer.GetEvo().Power.ToString();
        damagesText.text = offer.GetEvo().Damages.ToString();
        abilityText.text = offer.GetEvo().Ability.Description;
    }

    public void OnClick()
    {
        // Clicks do nothing when SetOffer was given no callback.
        if (onClickCb != null)
        {
            onClickCb(this);
        }
    }
}
