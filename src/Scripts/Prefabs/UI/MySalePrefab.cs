/*
 * Shows one of the player's own market offers. SetOffer stores the offer and loads the card's
 * data; Refresh runs only once that load finishes. Refresh then fills the clan icon, name, star
 * row, price, prismatic or immortal badge and rarity frame. Clicking the row opens the card's
 * details, and cancelling it removes the sale, then destroys the row.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MySalePrefab : MonoBehaviour
{
    [Header("Elements")]
    [SerializeField]
    private Image rarityImg = null;
    [SerializeField]
    private Image clanImg = null;
    [SerializeField]
    private TextMeshProUGUI nameText = null;
    [SerializeField]
    private Image prismaticImg = null;
    [SerializeField]
    private Image immortalImg = null;
    [SerializeField]
    private Transform starLayout = null;
    [SerializeField]
    private Sprite starOn = null;
    [SerializeField]
    private Sprite starOnPrismatic = null;
    [SerializeField]
    private Sprite starOnImmortal = null;
    [SerializeField]
    private Sprite starOff = null;
    [SerializeField]
    private TextMeshProUGUI priceText = null;

    [Header("Rarities")]
    [SerializeField]
    private Sprite[] rarities = null;

    private MarketOffer offer;

    public void SetOffer(MarketOffer o)
    {
        offer = o;
        offer.Card.LoadCardData(() => { Refresh(); });
    }

    private void Refresh()
    {
        // The callback can arrive after the row is destroyed; Unity's overloaded equality makes a
        // destroyed object compare equal to null, so the method returns before touching its
        // components.
        if (this == null || this.gameObject == null) return;
        clanImg.sprite = ClansMng.Instance.GetClanSpriteLow(offer.Card.Clan);
        nameText.text = offer.Card.Name;
        // Stars are matched 1-based against the layout's children. For example, with Level 2,
        // LevelMax 4 and five children: stars 1 and 2 are lit, stars 3 and 4 are off, and star 5
        // is hidden. The lit sprite follows State: "p", "i", or anything else.
        int i = 1;
        var starsEnum = starLayout.GetEnumerator();
        while (starsEnum.MoveNext())
        {
            var star = (Transform)starsEnum.Current;
            if (offer.Level >= i)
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
            else if (offer.Card.LevelMax >= i)
            {
                star.gameObject.SetActive(true);
                star.GetComponent<Image>().sprite = starOff;
            }
            else
                star.gameObject.SetActive(false);
            i++;
        }
        priceText.text = TextUtils.GetCleanNumber(offer.Price);
        prismaticImg.gameObject.SetActive(offer.State.Equals("p"));
        immortalImg.gameObject.SetActive(offer.State.Equals("i"));

        RefreshRarity();
    }

    private void RefreshRarity()
    {
        // Leader is checked before rarity and takes index 5. An oculus card takes index 6 unless
        // it is legendary, in which case it falls through to index 4. A rarity not listed in the
        // switch leaves the sprite unchanged.
        if (offer.Card.IsLeader)
            rarityImg.sprite = rarities[5];
        else if (offer.Card.IsOculus && offer.Card.Rarity != RarityConfig.RARITIES.LEGENDARY)
            rarityImg.sprite = rarities[6];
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

    public void OnOfferClick()
    {
        // Copies the collection data from the CardsDB entry with the same ID onto the offer's card
        // before the info view is shown.
        offer.Card.CollectionData = CardsDB.Instance.CollectionCards[offer.Card.ID].CollectionData;
        InfoCardView.Instance.ShowCardInfos(offer.Card, "#infos", offer.Level, offer.State, false, null);
    }

    public void OnCancelOffer()
    {
        // The row is destroyed only when MarketHandler calls back after the cancellation.
        MarketHandler.CancelSale(offer, () => { Destroy(this.gameObject); });
    }
}
