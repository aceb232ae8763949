/*
 * One card row in the shop's list of possible characters. SetCard stores the card and draws its
 * clan, name and rarity icon, plus an owned or not-owned label coloured by the card's total owned
 * count. Clicking opens the card's info at its minimum level with an empty state.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class PotentialCharacterPrefab : MonoBehaviour
{
    #region Properties
    [Header("Elements")]
    [SerializeField] private Image clanImg;
    [SerializeField] private TextMeshProUGUI nameText;
    [SerializeField] private Image rarityImg;
    [SerializeField] private TextMeshProUGUI ownedText;

    [Header("Colors")]
    [SerializeField] private Color ownedColor;
    [SerializeField] private Color notOwnedColor;

    private Card card;
    #endregion

    #region Methods
    public void SetCard(Card c)
    {
        card = c;
        Refresh();
    }

    public void Refresh()
    {
        clanImg.sprite = ClansMng.Instance.GetClanSpriteLow(card.Clan);
        nameText.text = card.Name;
        rarityImg.sprite = CommonAssetsMng.Instance.GetRarityIcon(card.IsLeader, card.IsOculus, card.Rarity);
        // Any copy at any level or state counts, since TotalOwned is tested above zero.
        ownedText.text = card.CollectionData.TotalOwned > 0 ? T._("Owned") : T._("Not owned");
        ownedText.color = card.CollectionData.TotalOwned > 0 ? ownedColor : notOwnedColor;
    }
    #endregion

    #region Buttons
    public void OnClick()
    {
        // Shows the card at LevelMin with an empty state, as a base preview.
        InfoCardView.Instance.ShowCardInfos(card, "#infos", card.LevelMin, "");
    }
    #endregion
}
