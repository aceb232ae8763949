/*
 * Holds the deck builder's card filter and sort settings and applies them to lists of cards. Each
 * button or slider handler changes one private setting, asks teamBattleDeckBuilderView to run
 * ApplyFiltersAndShowCards again, and then calls Refresh to redraw the controls from the fields.
 * FilterCards narrows a list by clan, drops each card for which ShouldDisable returns true, sorts
 * by the chosen key and passes the result to a callback. The search text has no backing field and
 * is read from searchInputField each time a card is checked. OnEnable redraws the controls so they
 * match the stored settings whenever the panel is enabled again.
 */
using System.Linq;
using UnityEngine;

public class TeamBattleFiltersUI : MonoBehaviour
{
    [SerializeField] private TeamBattleDeckBuilderView teamBattleDeckBuilderView;

    public GameObject FiltersBtn
    {
        get { return filtersBtn; }
    }
    [Header("Filters Button")]
    [SerializeField] private GameObject filtersBtn;

    [Header("Sort by button")]
    [SerializeField] TMPro.TextMeshProUGUI sortByButtonText;
    [SerializeField] GameObject sortByButtonArrow;

    [Header("Power slider")]
    [SerializeField] UnityEngine.UI.Extensions.RangeSlider powerSlider;
    [SerializeField] TMPro.TextMeshProUGUI powerMinText;
    [SerializeField] TMPro.TextMeshProUGUI powerMaxText;
    /// <summary>
    /// Inclusive power bounds read by ShouldDisable and pushed to powerSlider by Refresh; they
    /// start at 1 and 9.
    /// </summary>
    int powerMin = 1;
    int powerMax = 9;

    [Header("Damages slider")]
    [SerializeField] UnityEngine.UI.Extensions.RangeSlider damagesSlider;
    [SerializeField] TMPro.TextMeshProUGUI damagesMinText;
    [SerializeField] TMPro.TextMeshProUGUI damagesMaxText;
    /// <summary>
    /// Inclusive damages bounds, used the same way as the power bounds, with the same starting
    /// range of 1 to 9.
    /// </summary>
    int damagesMin = 1;
    int damagesMax = 9;


    [Header("Stars slider")]
    [SerializeField] UnityEngine.UI.Extensions.RangeSlider starsSlider;
    [SerializeField] TMPro.TextMeshProUGUI starsMinText;
    [SerializeField] TMPro.TextMeshProUGUI starsMaxText;

    /// <summary>
    /// Star bounds start at 1 and 5; Refresh treats 5 as the top of this slider when it sizes the
    /// labels.
    /// </summary>
    int starsMin = 1;
    int starsMax = 5;

    [Header("Rarities buttons")]
    [SerializeField] UnityEngine.UI.Image commonImg;
    [SerializeField] UnityEngine.UI.Image uncommonImg;
    [SerializeField] UnityEngine.UI.Image rareImg;
    [SerializeField] UnityEngine.UI.Image legendaryImg;
    [SerializeField] UnityEngine.UI.Image collectorImg;
    [SerializeField] UnityEngine.UI.Image mythicImg;
    /// <summary>
    /// A true flag lets cards of that rarity through; the On&lt;Rarity&gt; handlers flip these
    /// flags, and Refresh tints the matching image grey while a flag is false.
    /// </summary>
    bool showCommons = true;
    bool showUncommons = true;
    bool showRares = true;
    bool showLegendaries = true;
    bool showCollectors = true;
    bool showMythics = true;

    [SerializeField] TMPro.TMP_InputField searchInputField;
    public TMPro.TMP_InputField SearchInputField
    {
        get { return searchInputField; }
    }

    /// <summary>
    /// Selects the sort key in FilterCards and the label in Refresh: 0 name, 1 rarity, 2 power, 3
    /// damages, 4 owned count. OnSortBy cycles it and wraps from 4 back to 0.
    /// </summary>
    int sortByIndex = 0;
    /// <summary>
    /// When true, FilterCards sorts descending and Refresh turns the arrow to -90 degrees.
    /// </summary>
    bool sortByDesc = false;

    long minVallenoPrice = 0;
    long maxVallenoPrice = 0;

    /// <summary>
    /// Only redraws the controls from the stored settings; it does not filter the cards again.
    /// </summary>
    protected void OnEnable()
    {
        Refresh();
    }

    /// <summary>
    /// Builds a new list, so the input list is left unchanged, and hands it to onCardsFiltered. A
    /// clan with ID 0 matches every card; any other ID keeps only cards with the same ClanID. With
    /// a null callback the list is built and then dropped.
    /// </summary>
    public void FilterCards(Clan clan, System.Collections.Generic.List<CardInDeck> cards, System.Action<System.Collections.Generic.List<CardInDeck>> onCardsFiltered)
    {
        System.Collections.Generic.List<CardInDeck> cardsFiltered = new System.Collections.Generic.List<CardInDeck>();
        if (clan.ID == 0)
        {
            foreach (var item in cards)
            {
                if (ShouldDisable(item) == false)
                {
                    cardsFiltered.Add(item);
                }
            }
        }
        else
        {
            foreach (var item in cards.Where(c => c.ClanID == clan.ID).ToList())
            {
                if (ShouldDisable(item) == false)
                {
                    cardsFiltered.Add(item);
                }
            }
        }

        // LINQ OrderBy and OrderByDescending are stable, so cards with equal keys keep their
        // filtered order. An index outside 0..4 leaves the list in input order.
        switch (sortByIndex)
        {
            case 0: // Sort by Name
                if (sortByDesc)
                    cardsFiltered = cardsFiltered.OrderByDescending(c => c.Name).ToList();
                else
                    cardsFiltered = cardsFiltered.OrderBy(c => c.Name).ToList();

                break;
            case 1: // Rarity
                if (sortByDesc)
                    cardsFiltered = cardsFiltered.OrderByDescending(c => c.Rarity).ToList();
                else
                    cardsFiltered = cardsFiltered.OrderBy(c => c.Rarity).ToList();

                break;
            // Power and damages are read from the card's current evolution through GetEvo(), the
            // same values that ShouldDisable checks against the slider bounds.
            case 2: // Power
                if (sortByDesc)
                    cardsFiltered = cardsFiltered.OrderByDescending(c => c.GetEvo().Power).ToList();
                else
                    cardsFiltered = cardsFiltered.OrderBy(c => c.GetEvo().Power).ToList();

                break;
            case 3: // Damages
                if (sortByDesc)
                    cardsFiltered = cardsFiltered.OrderByDescending(c => c.GetEvo().Damages).ToList();
                else
                    cardsFiltered = cardsFiltered.OrderBy(c => c.GetEvo().Damages).ToList();
                
                break;
            // Sorts on CollectionData.TotalOwned, so a card whose CollectionData is missing cannot
            // be sorted in this mode.
            case 4: // Nb Owned
                if (sortByDesc)
                    cardsFiltered = cardsFiltered.OrderByDescending(c => c.CollectionData.TotalOwned).ToList();
                else
                    cardsFiltered = cardsFiltered.OrderBy(c => c.CollectionData.TotalOwned).ToList();

                break;
        }

        if (onCardsFiltered != null)
        {
            onCardsFiltered(cardsFiltered);
        }
    }

    /// <summary>
    /// Returns true when the card should be hidden under the current settings. Checks run in order,
    /// and the first one that fails returns at once. Search is skipped while the field is empty.
    /// Otherwise the text must appear, ignoring case, in the card name, in the current ability
    /// description or in the clan's current bonus description. For example, searching "fire" keeps
    /// a card whose ability mentions "Fire" even if its name does not.
    /// </summary>
    public bool ShouldDisable(CardInDeck card)
    {
        if (searchInputField.text.Equals("") == false)
        {
            if (card.Name.Contains(searchInputField.text, System.StringComparison.OrdinalIgnoreCase) == false && card.GetEvo().GetCurrentAbility().Description.Contains(searchInputField.text, System.StringComparison.OrdinalIgnoreCase) == false && card.Clan.GetCurrentBonus().Description.Contains(searchInputField.text, System.StringComparison.OrdinalIgnoreCase) == false)
            {
                return true;
            }
        }

        // Bounds are inclusive. With powerMin 3 and powerMax 6, power values 3 and 6 pass, while 2
        // and 7 are hidden.
        if (card.GetEvo().Power < powerMin || card.GetEvo().Power > powerMax)
        {
            return true;
        }
        if (card.GetEvo().Damages < damagesMin || card.GetEvo().Damages > damagesMax)
        {
            return true;
        }
        // The lower star bound is compared with card.Level, and the upper bound with the level of
        // the current evolution.
        if (card.Level < starsMin || card.GetEvo().Level > starsMax)
        {
            return true;
        }
        // Each rarity check hides the card when that rarity's show flag is false and the card has
        // that rarity.
        if (showCommons == false && card.Rarity == RarityConfig.RARITIES.COMMON)
        {
            return true;
        }
        if (showUncommons == false && card.Rarity == RarityConfig.RARITIES.UNCOMMON)
        {
            return true;
        }
        if (showRares == false && card.Rarity == RarityConfig.RARITIES.RARE)
        {
            return true;
        }
        if (showLegendaries == false && card.Rarity == RarityConfig.RARITIES.LEGENDARY)
        {
            return true;
        }
        if (showCollectors == false && card.Rarity == RarityConfig.RARITIES.COLLECTOR)
        {
            return true;
        }

        // Reaching this point means the card passed the search, range and rarity checks, so it
        // stays visible.
        return false;
    }

    /// <summary>
    /// Pushes the stored settings into the controls: the sort label, the arrow direction, the three
    /// sliders with their number labels and label widths, and the rarity tints. It only writes UI
    /// state, so it can follow any change to a setting.
    /// </summary>
    public void Refresh()
    {
        switch (sortByIndex)
        {
            case 0:
                // Each key goes through Translatable, starting with T_Start and then calling
                // Translate, so the button shows the localized name of the sort.
                sortByButtonText.GetComponent<Translatable>().T_Start("Name").Translate();
                break;
            case 1:
                sortByButtonText.GetComponent<Translatable>().T_Start("Rarity").Translate();
                break;
            case 2:
                sortByButtonText.GetComponent<Translatable>().T_Start("Power").Translate();
                break;
            case 3:
                sortByButtonText.GetComponent<Translatable>().T_Start("Damages").Translate();
                break;
            case 4:
                sortByButtonText.GetComponent<Translatable>().T_Start("Nb. Owned").Translate();
                break;
        }

        // Turns the arrow to -90 degrees on Z for descending order and to +90 for ascending order.
        if (sortByDesc)
            sortByButtonArrow.transform.localRotation = Quaternion.Euler(0, 0, -90);
        else
            sortByButtonArrow.transform.localRotation = Quaternion.Euler(0, 0, 90);

        // Writing LowValue and HighValue back keeps the handles in line with the int fields, which
        // snaps them to whole numbers after a handler has truncated the values.
        powerSlider.LowValue = powerMin;
        powerSlider.HighValue = powerMax;
        powerMinText.text = powerMin.ToString();
        powerMaxText.text = powerMax.ToString();

        // Sets the widths of the label parents. When the minimum reaches the top value 9, the max
        // box shrinks to 0. When the maximum sits at the bottom value 1, the min box shrinks to 0.
        // Otherwise both boxes are 90 wide. For example, min 9 and max 9 give 90 and 0, min 1 and
        // max 1 give 0 and 90, and min 2 and max 7 give 90 and 90.
        if (powerMin >= 9)
        {
            powerMinText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(90, powerMinText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
            powerMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(0, powerMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
        }
        else
        {
            if (powerMax <= 1)
            {
                powerMinText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(0, powerMinText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
                powerMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(90, powerMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
            }
            else
            {
                powerMinText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(90, powerMinText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
                powerMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(90, powerMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
            }
        }

        damagesSlider.LowValue = damagesMin;
        damagesSlider.HighValue = damagesMax;
        damagesMinText.text = damagesMin.ToString();
        damagesMaxText.text = damagesMax.ToString();

        // Same width rule as the power labels, using 9 as the top and 1 as the bottom.
        if (damagesMin >= 9)
        {
            damagesMinText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(90, damagesMinText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
            damagesMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(0, damagesMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
        }
        else
        {
            if (damagesMax <= 1)
            {
                damagesMinText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(0, damagesMinText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
                damagesMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(90, damagesMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
            }
            else
            {
                damagesMinText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(90, damagesMinText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
                damagesMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(90, damagesMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
            }
        }
 
        starsSlider.LowValue = starsMin;
        starsSlider.HighValue = starsMax;
        starsMinText.text = starsMin.ToString();
        starsMaxText.text = starsMax.ToString();

        // Same width rule, but the top is 5 because stars range from 1 to 5.
        if (starsMin >= 5)
        {
            starsMinText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(90, starsMinText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
            starsMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(0, starsMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
        }
        else
        {
            if (starsMax <= 1)
            {
                starsMinText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(0, starsMinText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
                starsMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(90, starsMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
            }
            else
            {
                starsMinText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(90, starsMinText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
                starsMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(90, starsMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
            }

        }

        // A flag that is off tints its image dark grey, at 0.3 on each colour channel; a flag that
        // is on tints it white.
        commonImg.color = showCommons ? Color.white : new Color(0.3f, 0.3f, 0.3f);
        uncommonImg.color = showUncommons ? Color.white : new Color(0.3f, 0.3f, 0.3f);
        rareImg.color = showRares ? Color.white : new Color(0.3f, 0.3f, 0.3f);
        legendaryImg.color = showLegendaries ? Color.white : new Color(0.3f, 0.3f, 0.3f);
        collectorImg.color = showCollectors ? Color.white : new Color(0.3f, 0.3f, 0.3f);
        mythicImg.color = showMythics ? Color.white : new Color(0.3f, 0.3f, 0.3f);
    }

    /// <summary>
    /// Advances the sort key through 0, 1, 2, 3, 4 and back to 0. The cards are sorted again before
    /// Refresh runs, so the list and the label change in the same call.
    /// </summary>
    public void OnSortBy()
    {
        sortByIndex++;
        if (sortByIndex > 4)
            sortByIndex = 0;

        teamBattleDeckBuilderView.ApplyFiltersAndShowCards();
        Refresh();
    }

    /// <summary>
    /// Flips the sort direction without changing the key, then sorts again and turns the arrow.
    /// </summary>
    public void OnSortByArrow()
    {
        sortByDesc = !sortByDesc;

        teamBattleDeckBuilderView.ApplyFiltersAndShowCards();
        Refresh();
    }

    /// <summary>
    /// The int cast truncates, so 3.8 becomes 3. Refresh then writes the whole number back to the
    /// slider.
    /// </summary>
    public void OnPower(float min, float max)
    {
        powerMin = (int)min;
        powerMax = (int)max;

        teamBattleDeckBuilderView.ApplyFiltersAndShowCards();
        Refresh();
    }
    /// <summary>
    /// Same truncation and order of update as OnPower, applied to the damages bounds.
    /// </summary>
    public void OnDamages(float min, float max)
    {
        damagesMin = (int)min;
        damagesMax = (int)max;


        teamBattleDeckBuilderView.ApplyFiltersAndShowCards();
        Refresh();
    }
    /// <summary>
    /// Same truncation and order of update as OnPower, applied to the star bounds.
    /// </summary>
    public void OnStars(float min, float max)
    {
        starsMin = (int)min;
        starsMax = (int)max;

        teamBattleDeckBuilderView.ApplyFiltersAndShowCards();
        Refresh();
    }

    /// <summary>
    /// Each rarity handler flips one flag, has the deck builder view filter and show the cards
    /// again, and then tints the buttons again through Refresh.
    /// </summary>
    public void OnCommon()
    {
        showCommons = !showCommons;

        teamBattleDeckBuilderView.ApplyFiltersAndShowCards();
        Refresh();
    }
    public void OnUncommon()
    {
        showUncommons = !showUncommons;

        teamBattleDeckBuilderView.ApplyFiltersAndShowCards();
        Refresh();
    }
    public void OnRare()
    {
        showRares = !showRares;

        teamBattleDeckBuilderView.ApplyFiltersAndShowCards();
        Refresh();
    }
    public void OnLegendary()
    {
        showLegendaries = !showLegendaries;

        teamBattleDeckBuilderView.ApplyFiltersAndShowCards();
        Refresh();
    }
    public void OnCollector()
    {
        showCollectors = !showCollectors;

        teamBattleDeckBuilderView.ApplyFiltersAndShowCards();
        Refresh();
    }
    public void OnMythic()
    {
        showMythics = !showMythics;

        teamBattleDeckBuilderView.ApplyFiltersAndShowCards();
        Refresh();
    }
}
