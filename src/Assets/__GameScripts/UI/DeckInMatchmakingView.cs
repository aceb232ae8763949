/*
 * Popup that shows the deck used for a quick battle. Show empties the card layout, opens the popup
 * and asks the server for the deck through the "battles.quickBattleDeck" call. The callback then
 * builds one card object per entry in the response's "CharactersList". Hide and every new Show
 * empty the layout, so cards from an earlier opening never pile up.
 */
using System.Collections.Generic;
using System;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

using Random = UnityEngine.Random;
using static UnityEngine.Analytics.Analytics;

public class DeckInMatchmakingView : MonoBehaviour
{
    public static DeckInMatchmakingView Instance = default;
    public DeckInMatchmakingView()
    {
        Instance = this;
    }

    [SerializeField]
    private MotionPopup motionPopup = default;

    [Header("Cards")]
    [SerializeField]
    private Transform deckLayout = default;
    [SerializeField]
    private GameObject cardUIPrefab = default;

    public void Show()
    {
        // Cleared before the request so that reopening starts from an empty layout, not from the
        // previous list.
        ClearCards();
        motionPopup.Show();

        API.DoSingleApiCall(new APICall("battles.quickBattleDeck",
                                        null,
                                        (data, errors) =>
                                        {
                                            // On any error the first message is shown in the
                                            // generic popup and no cards are created; the deck
                                            // popup itself stays open.
                                            if(errors != null && errors.HasErrors())
                                            {
                                                GenericPopupView.Instance.Show(T._($"Error"), errors.Errors[0].Message);
                                                return;
                                            }

                                            // Each list entry is wrapped in a Data object and
                                            // turned into a CardInDeck before a prefab instance
                                            // under deckLayout displays it.
                                            var list = data.Get("CharactersList") as List<object>;
                                            foreach(var c in list)
                                            {
                                                var card = new CardInDeck(new Data(c));
                                                GameObject cardPrefab = Instantiate(cardUIPrefab, deckLayout, false);
                                                cardPrefab.GetComponent<CardUIPrefab>().SetCard(card, 0, "", false);
                                            }
                                        }));
    }

    public void Hide()
    {
        ClearCards();
        motionPopup.Hide();
    }

    private void ClearCards()
    {
        // Unity's Destroy takes effect at the end of the frame, so destroying children while
        // iterating over the transform does not upset the loop.
        foreach(Transform child in deckLayout)
        {
            Destroy(child.gameObject);
        }
    }
}
