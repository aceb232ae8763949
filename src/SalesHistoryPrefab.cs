/*
 * Fills a small card for one past market sale: clan icon, name, stars, price, seller name and
 * rarity frame. SetOffer asks the card to load its data and Refresh runs in that callback. The
 * code checks that the component still exists first, since it may be destroyed while loading.
 * Clicking the card opens its info view, and clicking the seller opens their profile.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// // A LITTLE CARD REPRESENTING LAST SALES INFOS
/// </summary>
public class SalesHistoryPrefab : MonoBehaviour {
    #region VARIABLES
    [Header("Elements")]
    [SerializeField] private Image rarityImg;
    [SerializeField] private Image clanImg;
    [SerializeField] private TextMeshProUGUI nameText;
    [SerializeField] private Image prismaticImg;
    [SerializeField] private Image immortalImg;
    [SerializeField] private Transform starLayout;
    [SerializeField] private Sprite starOn;
    [SerializeField] private Sprite starOnPrismatic;
    [SerializeField] private Sprite starOnImmortal;
    [SerializeField] private Sprite starOff;
    [SerializeField] private TextMeshProUGUI priceText;
    [SerializeField] private TextMeshProUGUI playerNameText;

    [Header("Rarities")]
    [SerializeField] private Sprite[] rarities;

    private MarketOffer offer;
    #endregion
    #region SETTERS
    public void SetOffer(MarketOffer o) {
        offer = o;
        offer.Card.LoadCardData(() => { Refresh(); });
    }
    #endregion
    #region VIEW MANAGEMENT
    private void Refresh() {
        // Unity's overloaded == reports a destroyed component as null, which stops late load
        // callbacks from touching freed UI.
        if (this == null || gameObject == null)
            return;

        this.clanImg.sprite = ClansMng.Instance.GetClanSpriteLow(offer.Card.Clan);
        this.nameText.text = offer.Card.Name;
        // Walks the star children with a 1-based counter. For example, Level 3, LevelMax 5 and six
        // stars give three lit stars, two off stars and one hidden. The lit sprite depends on the
        // state: "p" prismatic, "i" immortal, anything else plain.
        int i = 1;
        foreach (Transform star in starLayout) {
            if (offer.Level >= i) {
                star.gameObject.SetActive(true);
                switch (offer.State) {
                    case "p": star.GetComponent<Image>().sprite = starOnPrismatic; break;
                    case "i": star.GetComponent<Image>().sprite = starOnImmortal; break;
                    default: star.GetComponent<Image>().sprite = starOn; break;
                }
            }
            else if (offer.Card.LevelMax >= i) {
                star.gameObject.SetActive(true);
                star.GetComponent<Image>().sprite = starOff;
            }
            else {
                star.gameObject.SetActive(false);
            }
            i++;
        }

        this.priceText.text = TextUtils.GetCleanNumber(offer.Price);
        // The same "p" and "i" state codes toggle the prismatic and immortal badges.
        prismaticImg.gameObject.SetActive(offer.State.Equals("p"));
        immortalImg.gameObject.SetActive(offer.State.Equals("i"));
        playerNameText.text = offer.Seller.Name;
        RefreshRarity();
    }
    /// <summary>
    /// Leader cards take frame 5 first, then non-legendary oculus cards frame 6, then rarities map
    /// to 0 through 4. Any other rarity leaves the previous sprite, and the array needs at least
    /// seven entries.
    /// </summary>
    private void RefreshRarity() {
        if (offer.Card.IsLeader) { this.rarityImg.sprite = rarities[5]; return; }
        if(offer.Card.IsOculus && offer.Card.Rarity != RarityConfig.RARITIES.LEGENDARY) { this.rarityImg.sprite = rarities[6]; return; }
        switch (offer.Card.Rarity) {
            case RarityConfig.RARITIES.COMMON: this.rarityImg.sprite = rarities[0]; break;
            case RarityConfig.RARITIES.UNCOMMON: this.rarityImg.sprite = rarities[1]; break;
            case RarityConfig.RARITIES.RARE: this.rarityImg.sprite = rarities[2]; break;
            case RarityConfig.RARITIES.COLLECTOR: this.rarityImg.sprite = rarities[3]; break;
            case RarityConfig.RARITIES.LEGENDARY: this.rarityImg.sprite = rarities[4]; break;
            default: break;
        }
    }
    #endregion
    #region CLICK
    public void OnOfferClick() {
        // Copies the player's collection data for this card ID from CardsDB before showing the
        // info view. The ID must exist in CollectionCards.
        offer.Card.CollectionData = CardsDB.Instance.CollectionCards[offer.Card.ID].CollectionData;
        InfoCardView.Instance.ShowCardInfos(offer.Card, "#infos", offer.Level, offer.State);
    }
    public void OnPlayerClick() {
        // A seller ID of 0 opens no profile.
        if (offer.Seller.ID == 0) return;

        OtherProfileView.Instance.ShowPlayerProfile(offer.Seller);
    }
    #endregion
}
