/*
 * Runs the workshop screen, where the player picks a recipe style, picks a card, fills craft slots
 * with owned copies of it, starts a craft through CauldronHandler, waits on a timer and claims the
 * reward. Show asks CauldronHandler for the current craft. With no craft it loads recipes and
 * builds the card list (SetRecipeType, then ShowCards, then ApplyFilters). With a craft it goes
 * straight to ShowTimer. Clicking a card leads to OnClickOnCard and ShowSlots, and clicking a slot
 * leads to OnClickOnSlot and OnCardToUseSelected; OnCraft sends the slot cards, and OnClaim plays
 * the reveal. The methods share recipes, currentRecipeIndex, craftSlots, selectedCardInCollection
 * and currentCauldronCraft, and recipes must be loaded before anything indexes
 * recipes[currentRecipeIndex].
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CauldronView : MonoBehaviour
{
    /// <summary>
    /// Assigned in the constructor, so it refers to the most recently constructed CauldronView.
    /// </summary>
    public static CauldronView Instance;

    [Header("Camera")]
    [SerializeField] private Camera cauldronCamera = null;

    /// <summary>
    /// The eye mask height is animated between 0 and 10000 by ShowEyeMaskOpenEffect and
    /// ShowEyeMaskCloseEffect to open or close the screen.
    /// </summary>
    [Header("EyeMask Effect")]
    [SerializeField] private GameObject eyeMaskGroup = null;
    [SerializeField] private RectTransform eyeMaskRect = null;

    [Header("Cauldron")]
    [SerializeField] private Image cauldronImg = null;

    /// <summary>
    /// SetRecipeType gives both texts the same title; styleTextWhite turns white for recognised
    /// recipe names and gray otherwise.
    /// </summary>
    [Header("Style select")]
    [SerializeField] private TextMeshProUGUI styleText = null;
    [SerializeField] private TextMeshProUGUI styleTextWhite = null;

    /// <summary>
    /// The three groups are the card list, the recipe check screen and the timer screen;
    /// SetRecipeType, OnClickOnCard and ShowTimer each turn one on and the other two off.
    /// </summary>
    [Header("Groups")]
    [SerializeField] private GameObject selectedCardGroup = null;
    [SerializeField] private GameObject checkRecipeGroup = null;
    [SerializeField] private GameObject timerGroup = null;

    [Header("Card scroll")]
    [SerializeField] private ScrollRect cardsScroll = null;
    [SerializeField] private Transform cardsLayout = null;

    [Header("Card search")]
    [SerializeField] private TextMeshProUGUI craftableOnlyText = null;
    [SerializeField] private TMP_InputField searchField = null;

    [Header("Card prefab")]
    [SerializeField] private GameObject cardInCauldronNestedPrefab = null;

    /// <summary>
    /// Each previous and next button has a WebGL twin, and RefreshSelectedCardChangeEvoButtons
    /// keeps both of a pair in the same interactable state.
    /// </summary>
    [Header("Recipe UI")]
    [SerializeField] private CauldronCardHandlerPrefab selectedCardInRecipeUI = null;
    [SerializeField] private Button previousSelectedCardEvoBtn = null;
    [SerializeField] private Button previousSelectedCardEvoWebGLBtn = null;
    [SerializeField] private Button nextSelectedCardEvoBtn = null;
    [SerializeField] private Button nextSelectedCardEvoWebGLBtn = null;
    [SerializeField] private GameObject craftSlotPrefab = null;
    [SerializeField] private Transform craftSlotsLayout = null;

    [Header("Validity checks")]
    [SerializeField] private Button craftBtn = null;

    /// <summary>
    /// This popup lists the owned copies that can go into the clicked slot; OnClickOnSlot fills it.
    /// </summary>
    [Header("Cards to use popup")]
    [SerializeField] private MotionPopup cardsToUseMotionPopup = null;
    [SerializeField] private TextMeshProUGUI popupCardToUseTitleText = null;
    [SerializeField] private Transform craftCardLinesLayout = null;
    [SerializeField] private GameObject craftCardLinePrefab = null;

    [Header("Timer UI")]
    [SerializeField] private TextMeshProUGUI timerText = null;
    [SerializeField] private GameObject claimBtn = null;
    [SerializeField] private GameObject showCraftedCardBtn = null;
    [SerializeField] private GameObject slimeFx = null;
    /// <summary>
    /// rewardCardUI shows the claimed card during OnClaim, and previewCardUI is toggled by
    /// ShowCurrentCraftedCard to preview the card being crafted.
    /// </summary>
    [SerializeField] private CauldronCardHandlerPrefab rewardCardUI = null;
    [SerializeField] private CauldronCardHandlerPrefab previewCardUI = null;

    [Header("Workshop Timer")]
    [SerializeField] private TextMeshProUGUI workshopTimerText = null;

    [Header("Particles")]
    [SerializeField] private GameObject insideCauldronParticles = null;

    /// <summary>
    /// Stays null until a CauldronHandler.GetRecipes callback stores the list, either from Show or
    /// from ShowCurrentCraftedCard.
    /// </summary>
    List<Recipe> recipes = null;

    /// <summary>
    /// Built by ShowSlots with one entry per slot of the current recipe; it stays null until the
    /// first ShowSlots call.
    /// </summary>
    List<CraftSlotPrefab> craftSlots = null;

    /// <summary>
    /// The card being crafted. The evo buttons replace it with a copy at another level, and
    /// OnClickOnSlot and WipeSlots read its Card.
    /// </summary>
    private CardInCollection selectedCardInCollection;
    /// <summary>
    /// Remembers which slot opened the popup, so OnCardToUseSelected knows where to place the
    /// chosen copy.
    /// </summary>
    private int currentClickedSlot;

    /// <summary>
    /// Null means no craft is running; ShowTimer, RefreshTimer and ShowCurrentCraftedCard all read
    /// it.
    /// </summary>
    private CauldronCraft currentCauldronCraft;

    /// <summary>
    /// Kept in a field so the delayed callback at the end of OnClaim can open the card info after
    /// several tweens.
    /// </summary>
    private CardInCollection lastCardReward;

    /// <summary>
    /// Copied from currentCauldronCraft.IsComplete in several places and set back to false when a
    /// claim returns.
    /// </summary>
    private bool hasCurrentCraftFinished;
    public bool HasCurrentCraftFinished { get => hasCurrentCraftFinished; }

    /// <summary>
    /// OnPreviousStyle and OnNextStyle wrap this index around both ends of recipes.
    /// </summary>
    private int currentRecipeIndex = 0;

    private bool craftableOnly = false;

    /// <summary>
    /// These handles are passed by ref to Coroutines.SecureStart and SecureStop, so each one names
    /// the running instance of its coroutine.
    /// </summary>
    private Coroutine refreshTimerCr = null;
    private Coroutine refreshWorkshopTimerCr = null; 

    private Coroutine playKarkassVoicelineCr = null;

    private Coroutine cauldronFloatingCr = null;

    public CauldronView()
    {
        Instance = this;
    }

    /// <summary>
    /// When focus returns during a craft, the craft is fetched again so the timer and the home view
    /// bounce catch up with the time spent away.
    /// </summary>
    protected void OnApplicationFocus(bool focus)
    {
        if(focus && currentCauldronCraft != null)
        {
            RefreshCurrentRecipe(() =>
            {
                if (HomeScene.Instance != null && HomeScene.Instance.HomeView.isActiveAndEnabled)
                {
                    HomeScene.Instance.HomeView.RefreshCraftBounce();
                }
            });
        }
    }

    /// <summary>
    /// Show resets the visuals and starts the workshop music, timer and voice lines. It then takes
    /// one of two paths, depending on whether the server reports a craft in progress.
    /// </summary>
    public void Show()
    {
        gameObject.SetActive(true);
        eyeMaskGroup.SetActive(true);
        // The mask starts at zero height so that ShowEyeMaskOpenEffect can grow it.
        eyeMaskRect.sizeDelta = new Vector2(eyeMaskRect.sizeDelta.x, 0f);

        // The cauldron starts transparent and 500 units low so that AnimateCauldron(true) can fade
        // it in and slide it up to 0.
        cauldronImg.color = new Color(1f, 1f, 1f, 0f);
        cauldronImg.transform.localPosition = new Vector3(0f, -500f, 0f);

        // Only AnimateCauldron turns the particles back on, and only while a craft exists.
        insideCauldronParticles.SetActive(false);

        SoundMng.Instance.PlayMusic("music_workshop", true, true);

        Coroutines.SecureStart(RefreshWorkshopTimer(), ref refreshWorkshopTimerCr);
        Coroutines.SecureStart(PlayKarkassVoiceline(), ref playKarkassVoicelineCr);

        CauldronHandler.GetCurrentRecipe((CauldronCraft c) =>
        {
            currentCauldronCraft = c;

            if (currentCauldronCraft == null)
            {
                // With no craft, recipes are loaded and the card list is opened with showCauldron
                // true, which also runs the cauldron entry animation.
                hasCurrentCraftFinished = false;
                CauldronHandler.GetRecipes((List<Recipe> r) =>
                {
                    recipes = r;
                    ShowEyeMaskOpenEffect(null);
                    SoundMng.Instance.PlaySFX("workshop_welcome");
                   SetRecipeType(true);
                });
            }
            else
            {
                // With a craft running, recipes are not loaded here; ShowCurrentCraftedCard loads
                // them when the preview is first asked for.
                ShowEyeMaskOpenEffect(null);
               
                if (currentCauldronCraft.IsComplete)
                {
                    SoundMng.Instance.PlaySFX("workshop_welcome_craft_done");
                }
                else
                {
                    SoundMng.Instance.PlaySFX("workshop_welcome");
                }

                // entry true makes ShowTimer run the cauldron entry animation.
                ShowTimer(true);
            }
        });
    }

    /// <summary>
    /// entry true slides the cauldron up and fades it in; false only updates the particles.
    /// </summary>
    public void AnimateCauldron(bool entry)
    {
        // Read when the call is made, so the particles match the craft state at that moment rather
        // than when the fade ends.
        bool isCrafting = currentCauldronCraft != null;

        if(entry)
        {
            SoundMng.Instance.PlaySFX("workshop_cauldron_appear");
            // Floating starts after the slide only if there is no craft or it is unfinished; a
            // finished cauldron stays still at y 0.
            LeanTween.moveLocalY(cauldronImg.gameObject, 0f, 1f).setEase(LeanTweenType.easeOutBack).setOnComplete(() =>
            {
                if (currentCauldronCraft == null || !currentCauldronCraft.IsComplete)
                {
                    Coroutines.SecureStart(CauldronFloating(), ref cauldronFloatingCr);
                }
            });

            LeanTween.alpha(cauldronImg.rectTransform, 1f, 0.5f).setOnComplete(() =>
            {
                insideCauldronParticles.SetActive(isCrafting);
            });
        }
        else
        {
            insideCauldronParticles.SetActive(isCrafting);
        }
    }

    /// <summary>
    /// RefreshCurrentRecipe fetches the craft again, updates hasCurrentCraftFinished, and redraws
    /// the timer without the entry animation while the view is active. It runs cb in every case,
    /// even when there is no craft.
    /// </summary>
    public void RefreshCurrentRecipe(Action cb = null)
    {
        CauldronHandler.GetCurrentRecipe((CauldronCraft c) =>
        {
            currentCauldronCraft = c;
            hasCurrentCraftFinished = currentCauldronCraft != null && currentCauldronCraft.IsComplete;

            if (currentCauldronCraft != null && gameObject.activeSelf)
            {
                ShowTimer(false);
            }

            if(cb != null)
            {
                cb();
            }
        });
    }

    /// <summary>
    /// Hide also works as a back button. From the recipe check screen it returns to the card list
    /// and leaves the view open.
    /// </summary>
    public void Hide()
    {
        if (checkRecipeGroup.activeSelf)
        {
            SetRecipeType();
            return;
        }

        if (previewCardUI.gameObject.activeSelf)
        {
            previewCardUI.gameObject.SetActive(false);
        }

        // Tweens and floating on the cauldron are stopped before deactivation, and the next Show
        // sets the cauldron position again.
        LeanTween.cancel(cauldronImg.gameObject);
        Coroutines.SecureStop(ref cauldronFloatingCr);

        gameObject.SetActive(false);

        // The card list entries are destroyed here and rebuilt by ShowCards the next time a recipe
        // type is set.
        foreach (Transform r in cardsLayout)
        {
            Destroy(r.gameObject);
        }

        SoundMng.Instance.StopMusic(true);

        if(HomeScene.Instance != null && HomeScene.Instance.HomeView.isActiveAndEnabled)
        {
            HomeScene.Instance.HomeView.RefreshCraftBounce();
        }
    }

    /// <summary>
    /// Shrinks the mask from 10000 to 0 over 0.5 s with a cubic ease-out, then hides the group and
    /// runs cb if one was given.
    /// </summary>
    void ShowEyeMaskCloseEffect(Action cb)
    {
        eyeMaskGroup.SetActive(true);
        eyeMaskRect.sizeDelta = new Vector2(eyeMaskRect.sizeDelta.x, 10000f);

        LeanTween.value(gameObject, (float value) =>
        {
            eyeMaskRect.sizeDelta = new Vector2(eyeMaskRect.sizeDelta.x, value);
        }, 10000f, 0f, 0.5f).setEase(LeanTweenType.easeOutCubic).setOnComplete(() =>
        {
            eyeMaskGroup.SetActive(false);
            if(cb != null)
            {
                cb();
            }
        });
    }

    /// <summary>
    /// The reverse of the close effect: it grows the mask from 0 to 10000 over 0.5 s with a cubic
    /// ease-in, then hides the group and runs cb.
    /// </summary>
    void ShowEyeMaskOpenEffect(Action cb)
    {
        eyeMaskGroup.SetActive(true);
        eyeMaskRect.sizeDelta = new Vector2(eyeMaskRect.sizeDelta.x, 0f);

        LeanTween.value(gameObject, (float value) =>
        {
            eyeMaskRect.sizeDelta = new Vector2(eyeMaskRect.sizeDelta.x, value);
        }, 0f, 10000f, 0.5f).setEase(LeanTweenType.easeInCubic).setOnComplete(() =>
        {
            eyeMaskGroup.SetActive(false);
            if(cb != null)
            {
                cb();
            }
        });
    }

    /// <summary>
    /// Wraps to the end of the list; for example, index 0 with 5 recipes becomes 4.
    /// </summary>
    public void OnPreviousStyle()
    {
        if(currentRecipeIndex <= 0)
        {
            currentRecipeIndex = recipes.Count - 1;
        }
        else
        {
            currentRecipeIndex -= 1;
        }

        SetRecipeType();
    }

    /// <summary>
    /// Wraps to the start of the list; for example, index 4 with 5 recipes becomes 0.
    /// </summary>
    public void OnNextStyle()
    {
        if(currentRecipeIndex + 1 >= recipes.Count)
        {
            currentRecipeIndex = 0;
        }
        else
        {
            currentRecipeIndex += 1;
        }

        SetRecipeType();
    }

    /// <summary>
    /// SetRecipeType redraws the style title and the card list for recipes[currentRecipeIndex].
    /// showCauldron additionally runs the cauldron entry animation.
    /// </summary>
    public void SetRecipeType(bool showCauldron = false)
    {
        // Recipe names listed here get a fixed display title in white; any other name is shown as
        // it stands in gray.
        switch (recipes[currentRecipeIndex].Name)
        {
            case "ga":
                styleText.text = "Golden Aura";
                styleTextWhite.text = styleText.text;
                styleTextWhite.color = Color.white;
                break;
            case "sdb":
                styleText.text = "Sapphire Deep Blue";
                styleTextWhite.text = styleText.text;
                styleTextWhite.color = Color.white;
                break;
            case "fp":
                styleText.text = "Frost Platinum";
                styleTextWhite.text = styleText.text;
                styleTextWhite.color = Color.white;
                break;
            case "ws":
                styleText.text = "Wonder Spectrum";
                styleTextWhite.text = styleText.text;
                styleTextWhite.color = Color.white;
                break;
            case "meteora":
                styleText.text = "Andromeda";
                styleTextWhite.text = styleText.text;
                styleTextWhite.color = Color.white;
                break;
            case "leader":
                styleText.text = "KnightBlaze";
                styleTextWhite.text = styleText.text;
                styleTextWhite.color = Color.white;
                break;
            case "oculus":
                styleText.text = "Void";
                styleTextWhite.text = styleText.text;
                styleTextWhite.color = Color.white;
                break;
            case "miss":
                styleText.text = "Glam";
                styleTextWhite.text = styleText.text;
                styleTextWhite.color = Color.white;
                break;
            case "noel":
                styleText.text = "Cold";
                styleTextWhite.text = styleText.text;
                styleTextWhite.color = Color.white;
                break;
            default:
                styleText.text = recipes[currentRecipeIndex].Name;
                styleTextWhite.text = styleText.text;
                styleTextWhite.color = Color.gray;
                break;
        }

        selectedCardGroup.SetActive(true);
        checkRecipeGroup.SetActive(false);
        timerGroup.SetActive(false);

        // The craftable-only label is rebuilt here so that it matches the flag after a style
        // change.
        craftableOnlyText.text = T._("Craftable only") + " : " + (craftableOnly ? T._("Yes") : T._("No"));

        // Old entries are removed before new ones are added, since ShowCards only appends.
        foreach (Transform r in cardsLayout)
        {
            Destroy(r.gameObject);
        }

        // A recipe's collection is fetched once, the first time it is empty or null. When the
        // cauldron animates as well, the cards appear 0.5 s after the animation starts.
        if(recipes[currentRecipeIndex].Collection == null || recipes[currentRecipeIndex].Collection.Count <= 0)
        {
            CauldronHandler.GetCollectionForRecipe(recipes[currentRecipeIndex], () =>
            {
                if (showCauldron)
                {
                    AnimateCauldron(true);
                    LeanTween.delayedCall(0.5f, () =>
                    {
                        ShowCards();
                    });
                }
                else
                {
                    ShowCards();
                }
            });
        }
        else
        {
            // When the collection is already loaded, the cauldron animation and the cards start
            // together.
            if (showCauldron)
            {
                AnimateCauldron(true);
            }

            ShowCards();
        }
    }

    /// <summary>
    /// ShowCards creates one card entry per card in the current recipe's collection, then reapplies
    /// the search and craftable-only filters to the new entries.
    /// </summary>
    public void ShowCards()
    {
        if(recipes[currentRecipeIndex].Collection != null && recipes[currentRecipeIndex].Collection.Count > 0)
        {
            float delay = 0f;

            foreach (Card c in recipes[currentRecipeIndex].Collection)
            {
                GameObject card = Instantiate(cardInCauldronNestedPrefab, cardsLayout, false);

                CauldronCardHandlerPrefab cP = card.GetComponent<CauldronCardHandlerPrefab>();

                // Every entry uses the first accepted state of the first slot, SlotsStates[0][0].
                // Its level is the lowest owned level in that state, and its craftable flag comes
                // from IsCardCraftable.
                cP.SetCard(new CardInCollection(c, c.CollectionData.GetLowestOwnedForState(recipes[currentRecipeIndex].SlotsStates[0][0]), recipes[currentRecipeIndex].SlotsStates[0][0], 0), delay, IsCardCraftable(c), false);

                // The appearance delays are staggered by 0.02 s, so the tenth card starts after
                // 0.18 s.
                delay += 0.02f;
            }
        }

        ApplyFilters();
    }

    /// <summary>
    /// OnClickOnCard switches from the card list to the recipe check screen for the clicked card
    /// and builds empty slots for it.
    /// </summary>
    public void OnClickOnCard(CardPrefab cP)
    {
        foreach (Transform r in cardsLayout)
        {
            Destroy(r.gameObject);
        }

        SoundMng.Instance.PlaySFX("workshop_open_recipe");

        selectedCardGroup.SetActive(false);
        checkRecipeGroup.SetActive(true);
        timerGroup.SetActive(false);

        // The selected card takes the level and state shown on the clicked entry.
        selectedCardInCollection = new CardInCollection(cP.Card, cP.DisplayedLevel, cP.DisplayedState, 0);

        selectedCardInRecipeUI.SetCard(selectedCardInCollection, 0f, true, true);
        ShowSlots();

        RefreshSelectedCardChangeEvoButtons();
    }

    void RefreshSelectedCardChangeEvoButtons() //called by OnClickOnCard + OnPreviousSelectedCardEvo + OnNextSelectedCardEvo
    {
        // A return of -1 means that no owned copy exists at a lower or higher level, which
        // disables the matching buttons.
        previousSelectedCardEvoBtn.interactable = GetSelectedCardPreviousLevel() > -1;
        previousSelectedCardEvoWebGLBtn.interactable = GetSelectedCardPreviousLevel() > -1;

        nextSelectedCardEvoBtn.interactable = GetSelectedCardNextLevel() > -1;
        nextSelectedCardEvoWebGLBtn.interactable = GetSelectedCardNextLevel() > -1;
    }

    /// <summary>
    /// Moving to another level clears any copies already placed in the slots.
    /// </summary>
    public void OnPreviousSelectedCardEvo()
    {
        int level = GetSelectedCardPreviousLevel();
        if (level > -1)
        {
            selectedCardInCollection = new CardInCollection(selectedCardInCollection.Card, level, selectedCardInCollection.State, 0);

            selectedCardInRecipeUI.SetLevel(level);
            WipeSlots();
            RefreshSelectedCardChangeEvoButtons();
        }
    }

    public void OnNextSelectedCardEvo()
    {
        int level = GetSelectedCardNextLevel();
        if (level > -1)
        {
            selectedCardInCollection = new CardInCollection(selectedCardInCollection.Card, level, selectedCardInCollection.State, 0);

            selectedCardInRecipeUI.SetLevel(level);
            WipeSlots();
            RefreshSelectedCardChangeEvoButtons();
        }
    }

    /// <summary>
    /// Walks down from Level - 1 to LevelMin and returns the first level with an owned copy in the
    /// current state, or -1. For example, at level 4 with LevelMin 1 and copies owned only at level
    /// 2, it checks 3, then 2, and returns 2.
    /// </summary>
    int GetSelectedCardPreviousLevel()
    {
        if (!CardsDB.Instance.CollectionCards.ContainsKey(selectedCardInCollection.Card.ID))
        {
            return -1;
        }

        if (selectedCardInCollection.Level > selectedCardInCollection.Card.LevelMin)
        {
            for (int i = selectedCardInCollection.Level - 1; i >= selectedCardInCollection.Card.LevelMin; i--)
            {
                if (CardsDB.Instance.CollectionCards[selectedCardInCollection.Card.ID].CollectionData.GetOwnedForLevel(i, selectedCardInCollection.State) > 0)
                {
                    return i;
                }
            }
        }

        return -1;
    }

    /// <summary>
    /// Walks up from Level + 1 to LevelMax and returns the first level with an owned copy in the
    /// current state, or -1. A card with IsMeteora whose NextEvoReleaseTime is still ahead of
    /// AcuteUtils.Timestamp can only move up while it is at LevelMin.
    /// </summary>
    int GetSelectedCardNextLevel()
    {
        if (!CardsDB.Instance.CollectionCards.ContainsKey(selectedCardInCollection.Card.ID))
        {
            return -1;
        }

        if (selectedCardInCollection.Level < selectedCardInCollection.Card.LevelMax)
        {
            for (int i = selectedCardInCollection.Level + 1; i <= selectedCardInCollection.Card.LevelMax; i++)
            {
                if (CardsDB.Instance.CollectionCards[selectedCardInCollection.Card.ID].CollectionData.GetOwnedForLevel(i, selectedCardInCollection.State) > 0)
                {
                    if(!selectedCardInCollection.Card.IsMeteora || selectedCardInCollection.Card.NextEvoReleaseTime <= AcuteUtils.Timestamp || selectedCardInCollection.Level <= selectedCardInCollection.Card.LevelMin)
                    {
                        return i;
                    }
                }
            }
        }

        return -1;
    }

    /// <summary>
    /// ShowSlots creates one slot per SlotsStates entry and gives each its list of accepted states,
    /// then sets the craft button from the slots' IsValid.
    /// </summary>
    void ShowSlots()
    {
        ClearSlots();

        craftSlots = new List<CraftSlotPrefab>();

        for(int i = 0; i < recipes[currentRecipeIndex].SlotsStates.Count; i++)
        {
            CraftSlotPrefab cSP = Instantiate(craftSlotPrefab, craftSlotsLayout, false).GetComponent<CraftSlotPrefab>();
            cSP.SetBaseInfos(selectedCardInCollection.Card, i, recipes[currentRecipeIndex].SlotsStates[i]);
            cSP.WipeCard(selectedCardInCollection.Card.Name);
            craftSlots.Add(cSP);
        }

        CheckRecipeValid();
    }

    /// <summary>
    /// Destroys the slot objects and empties the list, but keeps the list itself, so craftSlots is
    /// not null after the first ShowSlots.
    /// </summary>
    void ClearSlots()
    {
        if (craftSlots != null)
        {
            foreach (CraftSlotPrefab csP in craftSlots)
            {
                Destroy(csP.gameObject);
            }

            craftSlots.Clear();
        }
    }

    /// <summary>
    /// Clears the card in each existing slot and keeps the slots; this expects ShowSlots to have
    /// built craftSlots already.
    /// </summary>
    void WipeSlots()
    {
        foreach (CraftSlotPrefab csP in craftSlots)
        {
            csP.WipeCard(this.selectedCardInCollection.Card.Name);
        }
    }

    /// <summary>
    /// The craft button is interactable only when every slot reports IsValid; an empty slot list
    /// leaves it interactable.
    /// </summary>
    void CheckRecipeValid()
    {
        if (craftSlots == null)
        {
            return;
        }

        bool isValid = true;

        foreach (CraftSlotPrefab c in craftSlots)
        {
            if (!c.IsValid)
            {
                isValid = false;
            }
        }

        craftBtn.interactable = isValid;
    }

    /// <summary>
    /// OnClickOnSlot opens the popup and lists, from the highest level down and for each state slot
    /// s accepts, how many copies remain after subtracting those already placed in any slot at that
    /// level and state. For example, with 3 owned copies at level 2 and two slots already holding
    /// level 2 in that state, the line shows 1.
    /// </summary>
    public void OnClickOnSlot(int s)
    {
        currentClickedSlot = s;

        cardsToUseMotionPopup.Show();
        popupCardToUseTitleText.text = T._("Select your {0} copy", this.selectedCardInCollection.Card.Name);

        foreach (Transform r in craftCardLinesLayout)
        {
            Destroy(r.gameObject);
        }

        for (int level = selectedCardInCollection.Card.LevelMax; level >= selectedCardInCollection.Card.LevelMin; level--)
        {
            int numOwned = 0;

            foreach (string state in recipes[currentRecipeIndex].SlotsStates[s])
            {
                numOwned = selectedCardInCollection.Card.CollectionData.GetOwnedForLevel(level, state);

                foreach (CraftSlotPrefab csP in craftSlots)
                {
                    // Every slot is counted, including slot s itself if it already holds a copy.
                    if (csP.Card != null && csP.Card.Level == level && csP.Card.State.Equals(state))
                    {
                        numOwned -= 1;
                    }
                }

                // A line is shown only when at least one copy is left for that level and state.
                if (numOwned > 0)
                {
                    Instantiate(craftCardLinePrefab, craftCardLinesLayout, false).GetComponent<CraftCardLinePrefab>().SetCard(new CardInCollection(selectedCardInCollection.Card, level, state, 0), numOwned, OnCardToUseSelected);
                }
            }
        }
    }

    /// <summary>
    /// Places the copy in the slot remembered by OnClickOnSlot, closes the popup, and then checks
    /// the recipe again so the craft button follows the new slot state.
    /// </summary>
    public void OnCardToUseSelected(CardInCollection c)
    {
        craftSlots[currentClickedSlot].SetCard(c);
        BackFromCardsToUsePopup();
        CheckRecipeValid();
    }

    public void BackFromCardsToUsePopup()
    {
        cardsToUseMotionPopup.Hide();
    }

    /// <summary>
    /// OnCraft collects the slot cards in slot order and starts the recipe on the server. An empty
    /// slot shows an error popup and sends nothing.
    /// </summary>
    public void OnCraft()
    {
        SoundMng.Instance.PlaySFX("workshop_validate_recipe_button");

        List<CardInCollection> materials = new List<CardInCollection>();

        foreach (CraftSlotPrefab s in craftSlots)
        {
            if (s.Card == null)
            {
                GenericPopupView.Instance.Show(T._("Error"), T._("Not enough copies selected"));
                return;
            }
            else
            {
                materials.Add(s.Card);
            }
        }

        // On success the returned craft becomes current, and the timer screen opens without the
        // cauldron entry animation.
        CauldronHandler.StartRecipe(recipes[currentRecipeIndex].ID, selectedCardInCollection, materials, (CauldronCraft c, long oldValleno, long newValleno) =>
        {
            SoundMng.Instance.PlaySFX("workshop_validate_recipe_voice");

            currentCauldronCraft = c;
            ShowTimer(false);
        });
    }

    /// <summary>
    /// ShowTimer needs currentCauldronCraft to be non-null. It shows the claim button when the
    /// craft is complete and the preview button otherwise, and a complete craft also closes an open
    /// preview.
    /// </summary>
    public void ShowTimer(bool entry)
    {
        selectedCardGroup.SetActive(false);
        checkRecipeGroup.SetActive(false);
        timerGroup.SetActive(true);
        slimeFx.SetActive(false);

        rewardCardUI.gameObject.SetActive(false);

        showCraftedCardBtn.SetActive(!currentCauldronCraft.IsComplete);
        claimBtn.SetActive(currentCauldronCraft.IsComplete);

        if(currentCauldronCraft.IsComplete && previewCardUI.gameObject.activeSelf)
        {
            previewCardUI.HideAnimated();
        }

        hasCurrentCraftFinished = currentCauldronCraft.IsComplete;

        Coroutines.SecureStart(RefreshTimer(), ref refreshTimerCr);
        AnimateCauldron(entry);
    }

    /// <summary>
    /// Floating and cauldron tweens are stopped first so they cannot move the cauldron during the
    /// claim animation.
    /// </summary>
    public void OnClaim()
    {
        Coroutines.SecureStop(ref cauldronFloatingCr);
        LeanTween.cancel(cauldronImg.gameObject);

        CauldronHandler.ClaimCurrentRecipe((List<Reward> rewards) =>
        {
            timerText.text = T._("Awesome!");
            // The craft is cleared as soon as the claim returns, so floating and particles treat
            // the cauldron as empty from here on.
            currentCauldronCraft = null;
            claimBtn.SetActive(false);

            // The reveal runs in sequence. The cauldron drops to -350 in 0.5 s and the slime
            // shows. 0.75 s later the reward card appears at (25, 445, -40). 0.8 s after that the
            // slime hides and the card moves to y 0 over 1 s. 2 s later the card info opens and
            // the view hides, about 4 s after the claim.
            LeanTween.moveLocalY(cauldronImg.gameObject, -350f, 0.5f).setEase(LeanTweenType.easeInOutQuad).setOnComplete(() =>
            {
                slimeFx.SetActive(true);

                SoundMng.Instance.PlaySFX("workshop_reveal");

                LeanTween.delayedCall(0.75f, () =>
                {
                    rewardCardUI.transform.localPosition = new Vector3(25f, 445f, -40f);
                    rewardCardUI.gameObject.SetActive(true);
                    // Only the first reward is shown.
                    lastCardReward = new CardInCollection(rewards[0].Card, rewards[0].Card.Level, rewards[0].Card.State, 0);
                    rewardCardUI.SetCard(lastCardReward, 0f, true, false);

                    LeanTween.delayedCall(0.8f, () =>
                    {
                        SoundMng.Instance.PlaySFX("workshop_post_reveal_*");

                        slimeFx.SetActive(false);
                        LeanTween.moveLocalY(rewardCardUI.gameObject, 0f, 1f).setEase(LeanTweenType.easeInOutQuad);

                        LeanTween.delayedCall(2f, () =>
                        {
                            // The final step is skipped if the view has already been closed.
                            if (gameObject.activeSelf && lastCardReward != null)
                            {
                                InfoCardView.Instance.ShowCardInfos(lastCardReward.Card, "#infos", lastCardReward.Level, lastCardReward.State);
                                Hide();
                            }
                        });
                    });
                });
            });

            // This runs as soon as the claim returns, before any of the delayed reveal steps.
            hasCurrentCraftFinished = false;
        });
    }

    /// <summary>
    /// RefreshTimer updates the countdown once per real-time second while the view is active and
    /// the craft is unfinished. When a complete craft ends the loop, it shows the claim prompt
    /// instead.
    /// </summary>
    IEnumerator RefreshTimer()
    {
        while(gameObject.activeSelf && currentCauldronCraft != null && !currentCauldronCraft.IsComplete)
        {
            RefreshTimerText();

            yield return new WaitForSecondsRealtime(1f);
        }

        if (currentCauldronCraft.IsComplete)
        {
            timerText.text = T._("Touch to claim!");
            hasCurrentCraftFinished = true;
        }
    }

    public void RefreshTimerText()
    {
        // The remaining seconds count down to StartTime; for example, StartTime 1000 and a
        // timestamp of 940 give 60. A negative value shows the starting text.
        int timeToForge = (int)(currentCauldronCraft.StartTime - AcuteUtils.Timestamp);
        if (timeToForge >= 0)
        {
            timerText.text = T._("Crafting") + " : " + TextUtils.GetTimerTextFromSecondsLeft(timeToForge, false, -1, false);
        }
        else
        {
            timerText.text = T._("Starting...");
        }
    }

    /// <summary>
    /// RefreshWorkshopTimer shows the time left until ClientParameters.WorkshopEndTime, or the
    /// closed text once that has passed. It stops when the view becomes inactive, and Show starts
    /// it again.
    /// </summary>
    IEnumerator RefreshWorkshopTimer()
    {
        while (gameObject.activeSelf)
        {
            long remainingTime = GameMng.Instance.ClientParameters.WorkshopEndTime - AcuteUtils.Timestamp;

            if (remainingTime >= 0)
            {
                workshopTimerText.text = T._("Close in {0}", TextUtils.GetTimerTextFromSecondsLeft(remainingTime, false, -1, false));
            }
            else
            {
                workshopTimerText.text = T._("The workshop is closed");
            }

            yield return new WaitForSecondsRealtime(1f);
        }
    }

    /// <summary>
    /// checkRecipeGroup is turned off first so that Hide closes the view instead of stepping back
    /// to the card list.
    /// </summary>
    public void OnCollection()
    {
        if (HomeScene.Instance != null)
        {
            checkRecipeGroup.SetActive(false);
            Hide();
            HomeScene.Instance.OnCollection();
        }
    }

    /// <summary>
    /// The text argument is not read here, because ApplyFilters takes the search text from
    /// searchField directly.
    /// </summary>
    public void OnSearchByName(string text)
    {
        ApplyFilters();
    }

    /// <summary>
    /// ApplyFilters shows an entry when the search is empty or whitespace, or when the card name
    /// contains it with case ignored through ToLower. With craftableOnly on, IsCardCraftable must
    /// also return true. Children without a CauldronCardHandlerPrefab are left as they are.
    /// </summary>
    public void ApplyFilters()
    {
        foreach (Transform r in cardsLayout)
        {
            CauldronCardHandlerPrefab cP = r.GetComponent<CauldronCardHandlerPrefab>();
            if (cP != null)
            {
                bool isValidForSearch = string.IsNullOrWhiteSpace(searchField.text) || cP.CardInCollection.Card.Name.ToLower().Contains(searchField.text.ToLower());

                if (isValidForSearch && craftableOnly && !IsCardCraftable(cP.CardInCollection.Card))
                {
                    isValidForSearch = false;
                }

                cP.gameObject.SetActive(isValidForSearch);
            }
        }

        // The scroll returns to the start, since filtering changes which entries are visible.
        cardsScroll.horizontalNormalizedPosition = 0f;
    }

    /// <summary>
    /// ShowCurrentCraftedCard toggles the preview. When recipes are not loaded yet, it fetches them
    /// and calls itself again, so the preview opens after the fetch.
    /// </summary>
    public void ShowCurrentCraftedCard()
    {
        if(previewCardUI.gameObject.activeSelf)
        {
            previewCardUI.HideAnimated();
        }
        else
        {
            if (recipes == null)
            {
                CauldronHandler.GetRecipes((List<Recipe> r) =>
                {
                    recipes = r;

                    ShowCurrentCraftedCard();
                });
            }
            else
            {
                Recipe recipe = GetRecipeByID(currentCauldronCraft.RecipeID);

                if (recipe != null)
                {
                    // The preview shows the crafted character at its LevelMin in the first
                    // accepted state of the recipe's first slot. Nothing is shown if the craft's
                    // recipe ID is not in recipes.
                    CardInCollection c = new CardInCollection(CardsDB.Instance.CollectionCards[currentCauldronCraft.CraftCharacterID], CardsDB.Instance.CollectionCards[currentCauldronCraft.CraftCharacterID].LevelMin, recipe.SlotsStates[0][0], 0);
                    previewCardUI.gameObject.SetActive(true);
                    previewCardUI.SetCard(c, 0f, true, false);
                }
            }
        }
    }

    /// <summary>
    /// A linear search by ID. It returns null when recipes are not loaded or when no recipe
    /// matches.
    /// </summary>
    public Recipe GetRecipeByID(int id)
    {
        if(recipes == null)
        {
            return null;
        }

        foreach(Recipe r in recipes)
        {
            if(r.ID == id)
            {
                return r;
            }
        }

        return null;
    }

    /// <summary>
    /// Opens the rules page, appending the parameters from LinkURL.GetWebLoginParams and a question
    /// number.
    /// </summary>
    public void OnMoreInfos()
    {
        LinkURL.OpenURL("https://www.cardgame.example/game/rules/" + LinkURL.GetWebLoginParams() + "&question=207", false);
    }

    /// <summary>
    /// Plays the workshop_karkass_* sound every 10 to 30 seconds of scaled time. The active check
    /// after the wait skips the sound if the view was hidden during the wait.
    /// </summary>
    IEnumerator PlayKarkassVoiceline()
    {
        while(gameObject.activeSelf)
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(10f, 30f));

            if(gameObject.activeSelf)
            {
                SoundMng.Instance.PlaySFX("workshop_karkass_*");
            }
        }
    }

    /// <summary>
    /// CauldronFloating moves the cauldron to y -20 and then to y 20, 3 s each. The 3 s waits let
    /// each tween finish before the next one starts, and the loop ends once the view is inactive or
    /// the craft is complete.
    /// </summary>
    IEnumerator CauldronFloating()
    {
        while (gameObject.activeSelf && (currentCauldronCraft == null || !currentCauldronCraft.IsComplete))
        {
            if (gameObject.activeSelf)
            {
                if (currentCauldronCraft == null || !currentCauldronCraft.IsComplete)
                {
                    LeanTween.moveLocalY(cauldronImg.gameObject, -20f, 3f).setEase(LeanTweenType.easeInOutQuad);
                }
            }

            yield return new WaitForSeconds(3f);

            if (gameObject.activeSelf)
            {
                if (currentCauldronCraft == null || !currentCauldronCraft.IsComplete)
                {
                    LeanTween.moveLocalY(cauldronImg.gameObject, 20f, 3f).setEase(LeanTweenType.easeInOutQuad);
                }
            }

            yield return new WaitForSeconds(3f);
        }
    }

    /// <summary>
    /// IsCardCraftable assigns owned copies to slots greedily. For each slot it takes the first
    /// accepted state with more owned copies than already assigned, and statesCount tallies the
    /// assignments per state. Two slots that accept only one state need 2 owned copies in it: with
    /// 1 copy, the second slot computes 1 - 1 = 0 and fails. Counts come from GetOwnedForState,
    /// which is not split by level.
    /// </summary>
    public bool IsCardCraftable(Card c)
    {
        Dictionary<string, int> statesCount = new Dictionary<string, int>();

        for (int i = 0; i < recipes[currentRecipeIndex].SlotsStates.Count; i++)
        {
            bool hasFound = false;

            foreach (string state in recipes[currentRecipeIndex].SlotsStates[i])
            {
                int numOwnedForState = c.CollectionData.GetOwnedForState(state);

                if (numOwnedForState > 0)
                {
                    if (statesCount.ContainsKey(state))
                    {
                        numOwnedForState -= statesCount[state];
                        if (numOwnedForState <= 0)
                        {
                            // This state is used up by earlier slots, so the next accepted state
                            // for this slot is tried.
                            continue;
                        }
                        else
                        {
                            statesCount[state] += 1;
                        }
                    }
                    else
                    {
                        statesCount.Add(state, 1);
                    }

                    hasFound = true;
                    break;
                }
            }

            // A slot with no usable state makes the whole card uncraftable right away.
            if(!hasFound)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Toggles the filter, updates its label, and filters the current card list again.
    /// </summary>
    public void OnCraftableOnly()
    {
        craftableOnly = !craftableOnly;

        craftableOnlyText.text = T._("Craftable only") + " : " + (craftableOnly ? T._("Yes") : T._("No"));

        ApplyFilters();
    }
}
