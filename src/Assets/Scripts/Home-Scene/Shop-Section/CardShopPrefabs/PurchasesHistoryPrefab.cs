/*
 * One row in the market purchase history, drawn the same way as a live offer: clan, name, stars
 * tinted by state, price, state badges and rarity sprite, after the card data loads. Unlike a live
 * offer it has no buy action, and the seller's name is shown plain. Clicking the card opens its
 * info at the purchased level and state, and clicking the seller opens their profile.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class PurchasesHistoryPrefab : MonoBehaviour
{
    #region Properties
    [Header("Elements")]
    [SerializeField] private Image rarityImg;
    [SerializeField] private Image clanImg;
    [SerializeField] private TextMeshProUGUI nameText;

    [SerializeField] private Image prismaticImg;
    [SerializeField] private Image immortalImg;

    [SerializeField] private Transform starLayout;
    [SerializeField] private Sprite starOn, starOnPrismatic, starOnImmortal, starOff;

    [SerializeField] private TextMeshProUGUI priceText;
    [SerializeField] private TextMeshProUGUI playerNameText;

    [Header("Rarities")]
    [SerializeField] private Sprite[] rarities;

    private MarketOffer offer;
    #endregion

    #region Methods
    public void SetOffer(MarketOffer o)
    {
        offer = o;
        offer.Card.LoadCardData(() =>
        {
            Refresh();
        });
    }

    private void Refresh()
    {
        // A destroyed row compares equal to null in Unity, so a late load callback stops here.
        if (this == null || this.gameObject == null)
        {
            return;
        }
        clanImg.sprite = ClansMng.Instance.GetClanSpriteLow(offer.Card.Clan);
        nameText.text = offer.Card.Name;

        // Stars up to offer.Level use the "p", "i" or plain lit sprite, stars up to LevelMax use
        // starOff, and the rest are hidden.
        int lvlCtrl = 1;
        foreach (Transform star in starLayout)
        {
            if (offer.Level >= lvlCtrl)
            {
                star.gameObject.SetActive(true);
                switch (offer.State)
                {
                    case "p":
                        star.GetComponent<Image>().sprite = starOnPrismatic;
                        break;
                    case "i":
                        star.GetComponent<Image>().sprite = starOnImmortal;
                        break;
                    default:
                        star.GetComponent<Image>().sprite = starOn;
                        break;
                }
            }
            else if (offer.Card.LevelMax >= lvlCtrl)
            {
                star.gameObject.SetActive(true);
                star.GetComponent<Image>().sprite = starOff;
            }
            else
            {
                star.gameObject.SetActive(false);
            }
            lvlCtrl++;
        }

        priceText.text = TextUtils.GetCleanNumber(offer.Price);

        prismaticImg.gameObject.SetActive(offer.State.Equals("p"));
        immortalImg.gameObject.SetActive(offer.State.Equals("i"));

        playerNameText.text = offer.Seller.Name;

        RefreshRarity();
    }

    private void RefreshRarity()
    {
        // Order matters: Leader wins, Oculus applies only below legendary, and otherwise the index
        // follows the five rarities. The rarities array needs seven sprites.
        if (offer.Card.IsLeader)
            rarityImg.sprite = rarities[5];
        else if (offer.Card.IsOculus && offer.Card.Rarity != RarityConfig.RARITIES.LEGENDARY)
        {
            rarityImg.sprite = rarities[6];
        }
        else
        {
            switch (offer.Card.Rarity)
            {
                case RarityConfig.RARITIES.COMMON:
                    rarityImg.sprite = rarities[0];
                    break;
                case RarityConfig.RARITIES.UNCOMMON:
                    rarityImg.sprite = rarities[1];
                    break;
                case RarityConfig.RARITIES.RARE:
                    rarityImg.sprite = rarities[2];
                    break;
                case RarityConfig.RARITIES.COLLECTOR:
                    rarityImg.sprite = rarities[3];
                    break;
                case RarityConfig.RARITIES.LEGENDARY:
                    rarityImg.sprite = rarities[4];
                    break;
            }
        }
    }
    #endregion

    #region Buttons
    public void OnOfferClick()
    {
        // Requires the card's ID to be in CollectionCards, so the info view can show owned counts.
        offer.Card.CollectionData = CardsDB.Instance.CollectionCards[offer.Card.ID].CollectionData;
        InfoCardView.Instance.ShowCardInfos(offer.Card, "#infos", offer.Level, offer.State);
    }

    public void OnPlayerClick()
    {
        // Passes false, so the profile opened from history offers no challenge.
        OtherProfileView.Instance.ShowPlayerProfile(offer.Seller, false);
    }
    #endregion
}
