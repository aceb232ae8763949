/*
 * Popup listing the season's new character cards; clicking a card opens its details.
 */
using UnityEngine;

public class NewBloodsView : MonoBehaviour
{
    public static NewBloodsView Instance;

    [SerializeField]
    private MotionPopup popup;
    [SerializeField]
    private Transform layout;
    [SerializeField]
    private GameObject cardUIPrefab;

    public NewBloodsView()
    {
        Instance = this;
    }

    public void Show()
    {
        popup.Show();
        // Cards are built only when the layout is empty, one per configured new-character id; Hide
        // destroys them, so the next Show rebuilds them from the current parameters.
        if (layout.childCount < 1)
        {
            foreach (int id in GameMng.Instance.ClientParameters.SeasonNewCharactersIDs)
            {
                GameObject cardGo = Instantiate(cardUIPrefab, layout, false);
                // Each card is displayed at level 0.
                cardGo.GetComponent<CardUIPrefab>().SetCard(CardsDB.Instance.CollectionCards[id], 0, "");
                cardGo.GetComponent<CardUIPrefab>().OnClickCb = (CardUIPrefab cardUIPrefab) =>
                {
                    InfoCardView.Instance.ShowCardInfos(cardUIPrefab.Card, "#infos", cardUIPrefab.DisplayedLevel, cardUIPrefab.DisplayedState);
                };
            }
        }
    }

    public void Hide()
    {
        foreach (Transform t in layout)
        {
            Destroy(t.gameObject);
        }

        popup.Hide();
    }
}
