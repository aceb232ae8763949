/*
 * Shows one reward card in a summary list with its clan, name, level stars, state and rarity
 * icons, and a copy count. The card's data is loaded first, and the row is drawn only in the load
 * callback.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CardInSummaryPrefab : MonoBehaviour
{
    #region Components
    [Header("Elements")]
    [SerializeField] private Image rarityImg = null;
    [SerializeField] private Image clanImg = null;
    [SerializeField] private TextMeshProUGUI nameText = null;
    [SerializeField] private Image stateImg = null;
    [SerializeField] private Transform starLayout = null;
    [SerializeField] private TextMeshProUGUI countText = null;
    #endregion
    #region Variables
    private CardInReward card;
    private int count;
    #endregion

    public void SetCard(CardInReward c, int ct)
    {
        card = c;
        card.LoadCardData(() => {
            // The count is stored inside the callback so that Refresh applies it together with the
            // loaded card data.
            count = ct;
            Refresh();
        });
    }

    private void Refresh()
    {
        clanImg.sprite = ClansMng.Instance.GetClanSpriteLow(card.Clan);
        nameText.text = card.Name;
        int i = 1;
        // Each child of starLayout is star number i, counting from 1. For example, Level 2 and
        // LevelMax 4 on five stars give stars 1–2 lit, stars 3–4 shown as off, and star 5 hidden.
        foreach (Transform star in starLayout)
        {
            if (card.Level >= i)
            {
                star.gameObject.SetActive(true);
                star.GetComponent<Image>().sprite = CommonAssetsMng.Instance.GetStarSprite(card.Rarity, card.State);
            }
            else if (card.LevelMax >= i)
            {
                star.gameObject.SetActive(true);
                star.GetComponent<Image>().sprite = CommonAssetsMng.Instance.GetStarOffSprite();
            }
            else
                star.gameObject.SetActive(false);
            i++;
        }
        countText.text = "<size=24>x</size>" + count;
        stateImg.sprite = CommonAssetsMng.Instance.GetStateIcon(card.Rarity, card.State, card.IsMeteora, card.IsLeader, card.IsOculus, card.IsNoel, card.IsMiss);
        rarityImg.sprite = CommonAssetsMng.Instance.GetRarityIcon(card.IsLeader, card.IsOculus, card.Rarity);
    }
}
