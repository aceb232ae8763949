/*
 * Draws one card line inside the deck builder and lets the player step that card's level down or
 * up within the deck. SetCard loads the card's data, copies the collection data from CardsDB when
 * the card is in the collection, stores the click and long-touch callbacks, and then calls
 * Refresh. Refresh fills the line, decides which level buttons can be used, and decides whether
 * the missing background shows. For immortal cards, the level buttons devolve or evolve the card
 * through CollectionHandler. For other states, they move the deck entry to another level that has
 * spare owned copies. Each change is reported to the deck builder through
 * EditCardLevelFromDeckBuilder.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CardLineInDeckPrefab : MonoBehaviour
{
    #region Components
    [Header("Elements")]
    [SerializeField] private Image characterImg = null;
    [SerializeField] private Image clanImg = null;
    [SerializeField] private TextMeshProUGUI nameText = null;
    [SerializeField] private TextMeshProUGUI powerText = null;
    [SerializeField] private TextMeshProUGUI damagesText = null;
    [SerializeField] private Image prismaticImg = null;
    [SerializeField] private Image immortalImg = null;
    [SerializeField] private Transform starLayout = null;
    [SerializeField] private TextMeshProUGUI levelText = null;
    [SerializeField] private Image starImg = null;
    [SerializeField] private Sprite starOn = null;
    [SerializeField] private Sprite starOnPrismatic = null;
    [SerializeField] private Sprite starOnImmortal = null;
    [SerializeField] private Sprite starOff = null;
    [SerializeField] private Button previousEvoBtn = null;
    [SerializeField] private Button nextEvoBtn = null;
    [SerializeField] private GameObject missingBgImg = null;
    #endregion
    #region Variables
    private Action<CardLineInDeckPrefab> onClickCb;
    private Action<CardLineInDeckPrefab> onLongTouchCb;
    private CardInDeck card;
    #endregion
    #region Accessors
    public CardInDeck Card { get { return card; } }
    #endregion

    public void SetCard(CardInDeck c, Action<CardLineInDeckPrefab> onCardClicked, Action<CardLineInDeckPrefab> onCardLongTouch = null)
    {
        card = c;
        card.LoadCardData(() => {
            if (CardsDB.Instance.CollectionCards.ContainsKey(card.ID))
            {
                card.CollectionData = CardsDB.Instance.CollectionCards[card.ID].CollectionData;
            }
            onClickCb = onCardClicked;
            onLongTouchCb = onCardLongTouch;
            Refresh();
        });
    }

    /// <summary>
    /// Swaps in a new card and redraws it while keeping the callbacks stored by SetCard; the
    /// collection data is not copied here.
    /// </summary>
    public void ResetCard(CardInDeck c)
    {
        card = c;
        card.LoadCardData(() => {
            Refresh();
        });
    }

    public void Refresh()
    {
        // Unity's overloaded == makes this true for a destroyed component, so a Refresh that
        // reaches a destroyed line stops here.
        if (this == null || gameObject == null)
            return;

        clanImg.sprite = ClansMng.Instance.GetClanSpriteLow(card.Clan);
        // The artwork URL is built from the card, its level, and flags for the states "i" and
        // "rp".
        ImageAPI.LoadImage(gameObject, GameMng.Instance.ClientParameters.GetSetCharacterURL(card, card.Level, card.State.Equals("i"), card.State.Equals("rp")), characterImg);
        nameText.text = card.Name;
        powerText.text = card.GetEvo().Power.ToString();
        damagesText.text = card.GetEvo().Damages.ToString();
        if (starLayout != null)
        {
            int i = 1;
            // Star i (counting from 1) is lit in the state's colour up to Level, shown as off up
            // to LevelMax, and hidden above that. For example, Level 3 and LevelMax 5 on six stars
            // give three lit, two off and one hidden.
            foreach (Transform star in starLayout)
            {
                if (card.Level >= i)
                {
                    star.gameObject.SetActive(true);
                    switch (card.State)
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
                else if (card.LevelMax >= i)
                {
                    star.gameObject.SetActive(true);
                    star.GetComponent<Image>().sprite = starOff;
                }
                else
                    star.gameObject.SetActive(false);
                i++;
            }
        }
        if (levelText != null)
        {
            levelText.text = card.Level.ToString();
        }
        if (starImg != null)
        {
            switch (card.State)
            {
                case "p":
                    starImg.sprite = starOnPrismatic;
                    break;
                case "i":
                    starImg.sprite = starOnImmortal;
                    break;
                default:
                    starImg.sprite = starOn;
                    break;
            }
        }
        prismaticImg.gameObject.SetActive(card.State.Equals("p"));
        immortalImg.gameObject.SetActive(card.State.Equals("i"));

        // In the team battle deck builder the line is display-only: the level buttons and the
        // missing background are hidden, and the checks below are skipped.
        if (TeamBattleDeckBuilderView.Instance.gameObject.activeSelf)
        {
            previousEvoBtn.gameObject.SetActive(false);
            nextEvoBtn.gameObject.SetActive(false);
            missingBgImg.SetActive(false);
            return;
        }

        if (previousEvoBtn != null)
        {
            // && binds tighter than ||. So an immortal card can step down while it is above
            // LevelMin, and any card can step down when GetAvailablePreviousLevel finds a lower
            // level with spare copies.
            previousEvoBtn.interactable = card.State.Equals("i") && card.Level > card.LevelMin || GetAvailablePreviousLevel() > -1;
        }
        if (nextEvoBtn != null)
        {
            nextEvoBtn.interactable = card.State.Equals("i") && card.Level < card.LevelMax || GetAvailableNextLevel() > -1;
        }

        missingBgImg.SetActive(false);
        if (CardsDB.Instance.CollectionCards.ContainsKey(card.ID))
        {
            // Flags the line when no copy is owned at this exact level and state.
            missingBgImg.SetActive(CardsDB.Instance.CollectionCards[card.ID].CollectionData.GetOwnedForLevel(card.Level, card.State) < 1);
        }

        // A card that the current format excludes is flagged the same way, even if it is owned.
        if(CardsDB.Instance.CollectionCards.ContainsKey(card.ID) && HomeScene.Instance.CollectionView.FormatsUI.IsCardExcluded(new CardInCollection(CardsDB.Instance.CollectionCards[card.ID], card.Level, card.State, 0)))
        {
            missingBgImg.SetActive(true);
        }
    }

    public void OnClick()
    {
        if (onClickCb != null)
        {
            onClickCb(this);
        }
    }

    public void OnLongTouch()
    {
        if (onLongTouchCb != null)
        {
            onLongTouchCb(this);
        }
    }

    public void OnPreviousLevel()
    {
        if (card.State.Equals("i"))
        {
            // Both buttons are locked while the devolve request is pending, and they are
            // re-enabled from the card's level bounds on success or failure.
            previousEvoBtn.interactable = false;
            nextEvoBtn.interactable = false;
            CollectionHandler.DevolveCard(card, card.Level, card.State, 1,
                () =>
                {
                    previousEvoBtn.interactable = card.Level > card.LevelMin;
                    nextEvoBtn.interactable = card.Level < card.LevelMax;
                    // The deck builder is told the new level as card.Level - 1, read at the moment
                    // the success callback runs.
                    HomeScene.Instance.CollectionView.DeckbuilderUI.EditCardLevelFromDeckBuilder(this, card.Level - 1);
                    Refresh();
                    // Collection lines showing the same card ID are redrawn only while the
                    // collection view is active.
                    if (HomeScene.Instance != null && HomeScene.Instance.CollectionView.isActiveAndEnabled)
                    {
                        HomeScene.Instance.CollectionView.RefreshCardsWithID(card.ID);
                    }
                },
                () =>
                {
                    previousEvoBtn.interactable = card.Level > card.LevelMin;
                    nextEvoBtn.interactable = card.Level < card.LevelMax;
                });
        }
        else
        {
            // Non-immortal cards are not changed themselves; the deck entry moves to the nearest
            // lower level that has a spare owned copy, if there is one.
            int newLevel = GetAvailablePreviousLevel();
            if (newLevel > -1)
            {
                HomeScene.Instance.CollectionView.DeckbuilderUI.EditCardLevelFromDeckBuilder(this, newLevel);
                Refresh();
            }
        }
    }

    public void OnNextLevel()
    {
        if (card.State.Equals("i"))
        {
            previousEvoBtn.interactable = false;
            nextEvoBtn.interactable = false;
            CollectionHandler.EvolveCard(card, card.Level, card.State, 1,
                () =>
                {
                    previousEvoBtn.interactable = card.Level > card.LevelMin;
                    nextEvoBtn.interactable = card.Level < card.LevelMax;
                    HomeScene.Instance.CollectionView.DeckbuilderUI.EditCardLevelFromDeckBuilder(this, card.Level + 1);
                    Refresh();
                    if (HomeScene.Instance != null && HomeScene.Instance.CollectionView.isActiveAndEnabled)
                    {
                        HomeScene.Instance.CollectionView.RefreshCardsWithID(card.ID);
                    }
                },
                () =>
                {
                    previousEvoBtn.interactable = card.Level > card.LevelMin;
                    nextEvoBtn.interactable = card.Level < card.LevelMax;
                });
        }
        else
        {
            int newLevel = GetAvailableNextLevel();
            if (newLevel > -1)
            {
                HomeScene.Instance.CollectionView.DeckbuilderUI.EditCardLevelFromDeckBuilder(this, newLevel);
                Refresh();
            }
        }
    }

    /// <summary>
    /// Scans down from Level - 1 to LevelMin and returns the first level where owned copies
    /// outnumber the copies already in the current deck at that level and state. It returns -1 if
    /// there is no such level or the card is not in the collection. For example, at Level 5, if
    /// level 4 has 1 owned and 1 in the deck, and level 3 has 2 owned and 0 in the deck, the result
    /// is 3.
    /// </summary>
    private int GetAvailablePreviousLevel()
    {
        if (!CardsDB.Instance.CollectionCards.ContainsKey(card.ID))
            return -1;

        if (card.Level > card.LevelMin)
            for (int i = card.Level - 1; i >= card.LevelMin; i--)
            {
                if (CardsDB.Instance.CollectionCards[card.ID].CollectionData.GetOwnedForLevel(i, card.State) > HomeScene.Instance.CollectionView.DeckbuilderUI.GetCardCountInCurrentDeck(card.ID, i, card.State))
                    return i;
            }
        return -1;
    }

    /// <summary>
    /// Same scan upward to LevelMax, except that a Meteora card only qualifies once
    /// NextEvoReleaseTime is at or before the current timestamp, or while its current level is at
    /// or below LevelMin.
    /// </summary>
    private int GetAvailableNextLevel()
    {
        if (!CardsDB.Instance.CollectionCards.ContainsKey(card.ID))
            return -1;

        if (card.Level < card.LevelMax)
            for (int i = card.Level + 1; i <= card.LevelMax; i++)
            {
                if (CardsDB.Instance.CollectionCards[card.ID].CollectionData.GetOwnedForLevel(i, card.State) > HomeScene.Instance.CollectionView.DeckbuilderUI.GetCardCountInCurrentDeck(card.ID, i, card.State)
                    && (!card.IsMeteora || card.NextEvoReleaseTime <= AcuteUtils.Timestamp || card.Level <= card.LevelMin))
                    return i;
            }
        return -1;
    }
}
