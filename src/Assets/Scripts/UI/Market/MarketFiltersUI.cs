/*
 * Holds the market's filter and sort state, turns it into a filtered and sorted card list, and
 * keeps the filter panel's widgets in step with that state. FilterCards narrows the list to one
 * clan, or to all clans when the clan ID is 0. It then drops every card for which ShouldDisable
 * returns true, sorts by the chosen key and hands the result to a callback. The On… handlers are
 * the UI entry points: each changes one field, asks marketView to re-filter or refresh, then calls
 * Refresh so labels, sliders, icons and input fields show the new values. The edition index drives
 * a set of lookup methods that give each index a required rarity, a state code and five flags,
 * used both for filtering and for the edition button's name and icon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class MarketFiltersUI : MonoBehaviour
{
    /// <summary>
    /// Receives the handlers' re-filter and refresh calls; the handlers only change local state and
    /// then call this view.
    /// </summary>
    [SerializeField] MarketView marketView;


    [Header("Filters Button")]
    [SerializeField] GameObject filtersBtn;

    [Header("Sort by button")]
    [SerializeField] TextMeshProUGUI sortByButtonText;
    [SerializeField] GameObject sortByButtonArrow;

    [Header("Owned button")]
    [SerializeField] TextMeshProUGUI ownedButtonText;

    [Header("Edition button")]
    [SerializeField] TextMeshProUGUI editionButtonText;
    [SerializeField] Image editionImg;

    [Header("Valleno price range")]
    [SerializeField] TMP_InputField minVallenoInputField;
    [SerializeField] TMP_InputField maxVallenoInputField;

    [Header("Power slider")]
    [SerializeField] RangeSlider powerSlider;
    [SerializeField] TextMeshProUGUI powerMinText;
    [SerializeField] TextMeshProUGUI powerMaxText;

    [Header("Damages slider")]
    [SerializeField] RangeSlider damagesSlider;
    [SerializeField] TextMeshProUGUI damagesMinText;
    [SerializeField] TextMeshProUGUI damagesMaxText;

    [Header("Stars slider")]
    [SerializeField] RangeSlider starsSlider;
    [SerializeField] TextMeshProUGUI starsMinText;
    [SerializeField] TextMeshProUGUI starsMaxText;

    [Header("Rarities buttons")]
    [SerializeField] Image commonImg;
    [SerializeField] Image uncommonImg;
    [SerializeField] Image rareImg;
    [SerializeField] Image legendaryImg;
    [SerializeField] Image collectorImg;

    [SerializeField] TMP_InputField searchInputField;


    /// <summary>
    /// Position in the sort popup's option order: 0 price, 1 name, 2 rarity, 3 power, 4 damages, 5
    /// owned count. FilterCards and Refresh both switch on these same values, so adding a key means
    /// editing both switches and the OnSortBy list in the same order.
    /// </summary>
    int sortByIndex;
    /// <summary>
    /// True sorts high to low; Refresh also uses it to set the arrow's rotation.
    /// </summary>
    bool sortByDesc;

    /// <summary>
    /// 0 shows all cards, 1 keeps only cards with TotalOwned above 0, and 2 keeps only cards with
    /// TotalOwned of 0 or less.
    /// </summary>
    int ownedIndex;

    /// <summary>
    /// Edition index from 0 to 16, interpreted through GetEditionRarityRequired,
    /// GetEditionStateRequired and the five flag lookups; 0 adds no edition restriction.
    /// </summary>
    int editionIndex;

    /// <summary>
    /// Price bounds compared against MarketData.GetMinPrice(). A value of 0, which is also what a
    /// failed parse leaves, means that side is unbounded.
    /// </summary>
    long minVallenoPrice;
    long maxVallenoPrice;

    /// <summary>
    /// Inclusive stat bounds that start at the full ranges, so at first a card is dropped only if
    /// its value lies outside 1–9 for power and damages or 1–5 for stars.
    /// </summary>
    int powerMin = 1;
    int powerMax = 9;
    int damagesMin = 1;
    int damagesMax = 9;
    int starsMin = 1;
    int starsMax = 5;

    /// <summary>
    /// Rarity toggles that all start true; setting one to false hides every card of that rarity.
    /// </summary>
    bool showCommons = true;
    bool showUncommons = true;
    bool showRares = true;
    bool showLegendaries = true;
    bool showCollectors = true;

    public GameObject FiltersBtn
    {
        get
        {
            return filtersBtn;
        }
    }

    public TMP_InputField SearchInputField
    {
        get
        {
            return searchInputField;
        }
    }

    /// <summary>
    /// Read-only view of the edition selection for other components; it changes only through
    /// OnEdition.
    /// </summary>
    public int EditionIndex
    {
        get
        {
            return editionIndex;
        }
    }

    /// <summary>
    /// Re-syncs every widget from the stored fields each time the panel is enabled, since the
    /// fields keep their values while the object is inactive.
    /// </summary>
    protected void OnEnable()
    {
        Refresh();
    }

    /// <summary>
    /// Builds a new list and leaves the input list unchanged. A clan ID of 0 tests every card;
    /// otherwise only cards whose ClanID equals it are tested. The result goes to onCardsFiltered,
    /// and nothing is delivered if that callback is null.
    /// </summary>
    public void FilterCards(Clan clan, List<CardInMarket> cards, Action<List<CardInMarket>> onCardsFiltered)
    {
        List<CardInMarket> filteredCards = new List<CardInMarket>();

        if (clan.ID == 0)
        {
            foreach (CardInMarket card in cards)
            {
                bool disable = ShouldDisable(card);
                if (!disable)
                {
                    filteredCards.Add(card);
                }
            }
        }
        else
        {
            // The LINQ query is lazy and is enumerated once by the loop below.
            IEnumerable<CardInMarket> filtered_clan_cards = from c in cards where (c.ClanID == clan.ID) select c;
            foreach (CardInMarket card in filtered_clan_cards)
            {
                bool disable = ShouldDisable(card);
                if (!disable)
                {
                    filteredCards.Add(card);
                }
            }
        }

        // OrderBy and OrderByDescending are stable, so cards with equal keys keep their filtered
        // order. A sortByIndex outside 0–5 leaves the list in filtered order.
        switch (sortByIndex)
        {
            case 0:
                if (sortByDesc)
                {
                    // The price key is the value of MarketData.GetMinPrice() for each card.
                    filteredCards = filteredCards.OrderByDescending(c => c.MarketData.GetMinPrice()).ToList();
                }
                else
                {
                    filteredCards = filteredCards.OrderBy(c => c.MarketData.GetMinPrice()).ToList();
                }
                break;
            case 1:
                if (sortByDesc)
                {
                    // Names use LINQ's default string comparer, which is culture-aware.
                    filteredCards = filteredCards.OrderByDescending(c => c.Name).ToList();
                }
                else
                {
                    filteredCards = filteredCards.OrderBy(c => c.Name).ToList();
                }
                break;
            case 2:
                if (sortByDesc)
                {
                    // Rarity sorts by the enum's underlying value.
                    filteredCards = filteredCards.OrderByDescending(c => c.Rarity).ToList();
                }
                else
                {
                    filteredCards = filteredCards.OrderBy(c => c.Rarity).ToList();
                }
                break;
            case 3:
                if (sortByDesc)
                {
                    // Power and damages are read from the object returned by GetEvo(), the same
                    // source ShouldDisable uses for its stat bounds.
                    filteredCards = filteredCards.OrderByDescending(c => c.GetEvo().Power).ToList();
                }
                else
                {
                    filteredCards = filteredCards.OrderBy(c => c.GetEvo().Power).ToList();
                }
                break;
            case 4:
                if (sortByDesc)
                {
                    filteredCards = filteredCards.OrderByDescending(c => c.GetEvo().Damages).ToList();
                }
                else
                {
                    filteredCards = filteredCards.OrderBy(c => c.GetEvo().Damages).ToList();
                }
                break;
            case 5:
                if (sortByDesc)
                {
                    // The owned sort uses the same TotalOwned count as the ownership filter.
                    filteredCards = filteredCards.OrderByDescending(c => c.CollectionData.TotalOwned).ToList();
                }
                else
                {
                    filteredCards = filteredCards.OrderBy(c => c.CollectionData.TotalOwned).ToList();
                }
                break;
        }

        onCardsFiltered?.Invoke(filteredCards);
    }

    /// <summary>
    /// Returns true as soon as any one filter rejects the card, checking edition, search text,
    /// ownership, stats, price and rarity in that order. False means the card passed every test. It
    /// is public so a single card can be tested against the current filters.
    /// </summary>
    public bool ShouldDisable(CardInMarket card)
    {
        // Indices 3–6 demand the collector rarity returned by GetEditionRarityRequired.
        if (editionIndex == 3 || editionIndex == 4 || editionIndex == 5 || editionIndex == 6)
        {
            if (card.Rarity != GetEditionRarityRequired(editionIndex))
            {
                return true;
            }
        }

        // Index 13 demands legendary, 15 demands collector, and 14 only excludes collectors;
        // indices 0, 1, 2 and 16 add no rarity test.
        if (editionIndex == 13 && card.Rarity != GetEditionRarityRequired(editionIndex))
        {
            return true;
        }

        if (editionIndex == 14 && card.Rarity == RarityConfig.RARITIES.COLLECTOR)
        {
            return true;
        }

        if (editionIndex == 15 && card.Rarity != GetEditionRarityRequired(editionIndex))
        {
            return true;
        }

        // For indices 3–13, all five flags must equal the lookup values exactly, so a card with an
        // extra flag set is dropped. Example: index 9 keeps only cards with IsLeader true and
        // IsMeteora, IsOculus, IsNoel and IsMiss all false.
        if (editionIndex > 2 && editionIndex < 14 && card.IsMeteora != GetMeteora(editionIndex))
        {
            return true;
        }

        if (editionIndex > 2 && editionIndex < 14 && card.IsLeader != GetLeader(editionIndex))
        {
            return true;
        }

        if (editionIndex > 2 && editionIndex < 14 && card.IsOculus != GetOculus(editionIndex))
        {
            return true;
        }

        if (editionIndex > 2 && editionIndex < 14 && card.IsNoel != GetNoel(editionIndex))
        {
            return true;
        }

        if (editionIndex > 2 && editionIndex < 14 && card.IsMiss != GetMiss(editionIndex))
        {
            return true;
        }


        // An empty search text skips this test. Otherwise the card survives if the text appears,
        // ignoring case, in its name, its clan's name, its current ability description or its
        // clan's current bonus description, and it is dropped only when all four miss.
        if (!searchInputField.text.Equals("")
            && !card.Name.Contains(searchInputField.text, StringComparison.OrdinalIgnoreCase)
            && !card.Clan.Name.Contains(searchInputField.text, StringComparison.OrdinalIgnoreCase)
            && !card.GetEvo().GetCurrentAbility().Description.Contains(searchInputField.text, StringComparison.OrdinalIgnoreCase)
            && !card.Clan.GetCurrentBonus().Description.Contains(searchInputField.text, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }


        if (ownedIndex == 1 && card.CollectionData.TotalOwned <= 0)
        {
            return true;
        }

        if (ownedIndex == 2 && card.CollectionData.TotalOwned > 0)
        {
            return true;
        }


        // Bounds are inclusive: with powerMin 3 and powerMax 5, powers 3, 4 and 5 pass.
        if (card.GetEvo().Power < powerMin || card.GetEvo().Power > powerMax)
        {
            return true;
        }

        if (card.GetEvo().Damages < damagesMin || card.GetEvo().Damages > damagesMax)
        {
            return true;
        }

        if (card.Level < starsMin || card.GetEvo().Level > starsMax)
        {
            return true;
        }


        // Each price bound applies only when it is above 0. Example: min 100 with max 0 keeps
        // every card whose GetMinPrice() is 100 or more.
        if (minVallenoPrice > 0 && card.MarketData.GetMinPrice() < minVallenoPrice)
        {
            return true;
        }

        if (maxVallenoPrice > 0 && card.MarketData.GetMinPrice() > maxVallenoPrice)
        {
            return true;
        }


        // A card whose rarity is not one of these five enum values is never hidden by the toggles.
        if (!showCommons && card.Rarity == RarityConfig.RARITIES.COMMON)
        {
            return true;
        }

        if (!showUncommons && card.Rarity == RarityConfig.RARITIES.UNCOMMON)
        {
            return true;
        }

        if (!showRares && card.Rarity == RarityConfig.RARITIES.RARE)
        {
            return true;
        }

        if (!showLegendaries && card.Rarity == RarityConfig.RARITIES.LEGENDARY)
        {
            return true;
        }

        if (!showCollectors && card.Rarity == RarityConfig.RARITIES.COLLECTOR)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Pushes the stored state to the widgets without touching the card list; every handler calls
    /// it after changing a field. The labels are set through their Translatable component, so a
    /// text object without one would make the chained call throw.
    /// </summary>
    public void Refresh()
    {
        switch (sortByIndex)
        {
            case 0:
                sortByButtonText.GetComponent<Translatable>().T_Start("Price").Translate();
                break;
            case 1:
                sortByButtonText.GetComponent<Translatable>().T_Start("Name").Translate();
                break;
            case 2:
                sortByButtonText.GetComponent<Translatable>().T_Start("Rarity").Translate();
                break;
            case 3:
                sortByButtonText.GetComponent<Translatable>().T_Start("Power").Translate();
                break;
            case 4:
                sortByButtonText.GetComponent<Translatable>().T_Start("Damages").Translate();
                break;
            case 5:
                sortByButtonText.GetComponent<Translatable>().T_Start("Nb. Owned").Translate();
                break;
        }

        // The arrow is rotated to -90 degrees for descending and 90 for ascending.
        if (sortByDesc)
        {
            sortByButtonArrow.transform.localRotation = Quaternion.Euler(0, 0, -90);
        }
        else
        {
            sortByButtonArrow.transform.localRotation = Quaternion.Euler(0, 0, 90);
        }

        switch (ownedIndex)
        {
            case 0:
                ownedButtonText.GetComponent<Translatable>().T_Start("All").Translate();
                break;
            case 1:
                ownedButtonText.GetComponent<Translatable>().T_Start("Owned").Translate();
                break;
            case 2:
                ownedButtonText.GetComponent<Translatable>().T_Start("Missing").Translate();
                break;
        }

        // Index 0 shows the translated "All". Other indices get a name built by
        // RarityConfig.GetStateName from the same lookups ShouldDisable uses, passed through
        // X_Start.
        if (editionIndex == 0)
        {
            editionButtonText.GetComponent<Translatable>().T_Start("All").Translate();
        }
        else
        {
            editionButtonText.GetComponent<Translatable>().X_Start(
                RarityConfig.GetStateName(
                    GetEditionRarityRequired(editionIndex),
                    GetEditionStateRequired(editionIndex),
                    GetMeteora(editionIndex),
                    GetLeader(editionIndex),
                    GetOculus(editionIndex),
                    GetNoel(editionIndex),
                    GetMiss(editionIndex))
                 ).Translate();
        }

        // The icon is set for every index, including 0, from that index's lookups.
        editionImg.sprite = CommonAssetsMng.Instance.GetStateIcon(
            GetEditionRarityRequired(editionIndex),
            GetEditionStateRequired(editionIndex),
            GetMeteora(editionIndex),
            GetLeader(editionIndex),
            GetOculus(editionIndex),
            GetNoel(editionIndex),
            GetMiss(editionIndex)
            );

        // Slider handles are set from the fields here as well as by the slider events, so Refresh
        // restores them after OnEnable.
        powerSlider.LowValue = powerMin;
        powerSlider.HighValue = powerMax;
        powerMinText.text = powerMin.ToString();
        powerMaxText.text = powerMax.ToString();
        // When both handles sit at one end, one label's parent is shrunk to zero width and the
        // other kept at 90, so a single number shows. Example: powerMin 9 and powerMax 9 keeps the
        // min label and hides the max label, and 1 and 1 does the reverse; any other pair shows
        // both. Damages repeat this at 9 and stars at 5.
        if (powerMin >= 9)
        {
            powerMinText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(90, powerMinText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
            powerMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(0, powerMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
        }
        else if (powerMax <= 1)
        {
            powerMinText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(0, powerMinText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
            powerMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(90, powerMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
        }
        else
        {
            powerMinText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(90, powerMinText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
            powerMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(90, powerMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
        }

        damagesSlider.LowValue = damagesMin;
        damagesSlider.HighValue = damagesMax;
        damagesMinText.text = damagesMin.ToString();
        damagesMaxText.text = damagesMax.ToString();
        if (damagesMin >= 9)
        {
            damagesMinText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(90, damagesMinText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
            damagesMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(0, damagesMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
        }
        else if (damagesMax <= 1)
        {
            damagesMinText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(0, damagesMinText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
            damagesMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(90, damagesMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
        }
        else
        {
            damagesMinText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(90, damagesMinText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
            damagesMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(90, damagesMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
        }

        starsSlider.LowValue = starsMin;
        starsSlider.HighValue = starsMax;
        starsMinText.text = starsMin.ToString();
        starsMaxText.text = starsMax.ToString();
        if (starsMin >= 5)
        {
            starsMinText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(90, starsMinText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
            starsMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(0, starsMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
        }
        else if (starsMax <= 1)
        {
            starsMinText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(0, starsMinText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
            starsMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(90, starsMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
        }
        else
        {
            starsMinText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(90, starsMinText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
            starsMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(90, starsMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
        }

        // Hidden rarities dim their button to grey (0.3, 0.3, 0.3), and shown ones stay white.
        commonImg.color = showCommons ? Color.white : new Color(.3f, .3f, .3f);
        uncommonImg.color = showUncommons ? Color.white : new Color(.3f, .3f, .3f);
        rareImg.color = showRares ? Color.white : new Color(.3f, .3f, .3f);
        legendaryImg.color = showLegendaries ? Color.white : new Color(.3f, .3f, .3f);
        collectorImg.color = showCollectors ? Color.white : new Color(.3f, .3f, .3f);

        // Writes the parsed prices back, so an unparsable entry shows as 0 and a raised max shows
        // the min value.
        minVallenoInputField.text = minVallenoPrice.ToString();
        maxVallenoInputField.text = maxVallenoPrice.ToString();
    }


    /// <summary>
    /// The popup returns the chosen position, which is stored directly as sortByIndex, so this
    /// option order must match the switch cases in FilterCards and Refresh.
    /// </summary>
    public void OnSortBy()
    {
        Dictionary<string, Sprite> options = new Dictionary<string, Sprite>
        {
            { T._("Price"), null },
            { T._("Name"), null },
            { T._("Rarity"), null },
            { T._("Power"), null },
            { T._("Damages"), null },
            { T._("Nb. Owned"), null }
        };

        GenericSelectorPopup.Instance.ShowOptions(options, sortByIndex, (oI) =>
        {
            sortByIndex = oI;
            marketView.ApplyFilters();

            Refresh();
        });
    }

    /// <summary>
    /// Flips only the direction; the sort key stays.
    /// </summary>
    public void OnSortByArrow()
    {
        sortByDesc = !sortByDesc;
        marketView.ApplyFilters();

        Refresh();
    }

    /// <summary>
    /// Popup positions 0–2 map straight to the ownedIndex values used by ShouldDisable.
    /// </summary>
    public void OnOwned()
    {
        Dictionary<string, Sprite> options = new Dictionary<string, Sprite>
        {
            { T._("All"), null },
            { T._("Owned"), null },
            { T._("Missing"), null }
        };

        GenericSelectorPopup.Instance.ShowOptions(options, ownedIndex, (oI) =>
        {
            ownedIndex = oI;
            marketView.ApplyFilters();

            Refresh();
        });
    }

    /// <summary>
    /// Builds the edition list for the popup. Index 0 always comes first, and indices 1–16 follow,
    /// except 14 and 15 when the "savage" skin is not unlocked and any index with state code "rp"
    /// (only 16) when "rampage" is not unlocked. Because skipped indices shift later entries,
    /// editionIndices records which edition each popup position stands for.
    /// </summary>
    public void OnEdition()
    {
        Dictionary<string, Sprite> options = new Dictionary<string, Sprite>
        {
            { T._("All"), CommonAssetsMng.Instance.GetStateIcon(
                    GetEditionRarityRequired(0),
                    GetEditionStateRequired(0),
                    GetMeteora(0),
                    GetLeader(0),
                    GetOculus(0),
                    GetNoel(0),
                    GetMiss(0)
                ) }
        };

        // Position p in the popup stands for editionIndices[p]. Example: with "savage" locked and
        // "rampage" unlocked, positions 0–13 are indices 0–13 and position 14 is index 16.
        List<int> editionIndices = new List<int> { 0 };

        for (int i = 1; i <= 16; i++)
        {
            if (i == 14 && !GameMng.Instance.ClientParameters.UnlockedSkins.Contains("savage"))
                continue;
            if (i == 15 && !GameMng.Instance.ClientParameters.UnlockedSkins.Contains("savage"))
                continue;

            if (GetEditionStateRequired(i).Equals("rp") && !GameMng.Instance.ClientParameters.UnlockedSkins.Contains("rampage"))
                continue;

            editionIndices.Add(i);
            // Dictionary.Add throws ArgumentException on a repeated key, so GetStateName must give
            // a distinct name for every listed index.
            options.Add(RarityConfig.GetStateName(
                    GetEditionRarityRequired(i),
                    GetEditionStateRequired(i),
                    GetMeteora(i),
                    GetLeader(i),
                    GetOculus(i),
                    GetNoel(i),
                    GetMiss(i)
                ),
                i == 0 ? null : CommonAssetsMng.Instance.GetStateIcon(
                    GetEditionRarityRequired(i),
                    GetEditionStateRequired(i),
                    GetMeteora(i),
                    GetLeader(i),
                    GetOculus(i),
                    GetNoel(i),
                    GetMiss(i)
                ));
        }

        // IndexOf turns the stored edition back into a popup position and gives -1 if that edition
        // is not in the current list. The callback maps the chosen position back through
        // editionIndices.
        GenericSelectorPopup.Instance.ShowOptions(options, editionIndices.IndexOf(editionIndex), (eD) =>
        {
            editionIndex = editionIndices[eD];
            marketView.Refresh();

            Refresh();
        });
    }

    /// <summary>
    /// Shows a translated information popup and changes no filter state.
    /// </summary>
    public void OnFormat()
    {
        GenericPopupView.Instance.Show(T._("Information"), T._("Coming soon"));
    }


    /// <summary>
    /// Slider values are truncated to int, so 3.7 becomes 3. Both fields are set before marketView
    /// re-filters.
    /// </summary>
    public void OnPower(float min, float max)
    {
        powerMin = (int)min;
        powerMax = (int)max;
        marketView.ApplyFilters();
        Refresh();
    }

    /// <summary>
    /// Follows the same pattern as OnPower for the damages bounds.
    /// </summary>
    public void OnDamages(float min, float max)
    {
        damagesMin = (int)min;
        damagesMax = (int)max;
        marketView.ApplyFilters();
        Refresh();
    }

    /// <summary>
    /// Follows the same pattern as OnPower for the star bounds.
    /// </summary>
    public void OnStars(float min, float max)
    {
        starsMin = (int)min;
        starsMax = (int)max;
        marketView.ApplyFilters();
        Refresh();
    }


    /// <summary>
    /// Each rarity handler flips one toggle, re-filters and redraws, so a second click restores the
    /// earlier state.
    /// </summary>
    public void OnCommon()
    {
        showCommons = !showCommons;
        marketView.ApplyFilters();
        Refresh();
    }

    public void OnUncommon()
    {
        showUncommons = !showUncommons;
        marketView.ApplyFilters();
        Refresh();
    }

    public void OnRare()
    {
        showRares = !showRares;
        marketView.ApplyFilters();
        Refresh();
    }

    public void OnLegendary()
    {
        showLegendaries = !showLegendaries;
        marketView.ApplyFilters();
        Refresh();
    }

    public void OnCollector()
    {
        showCollectors = !showCollectors;
        marketView.ApplyFilters();
        Refresh();
    }


    /// <summary>
    /// TryParse writes 0 on failure, so clearing or mistyping the field removes the lower bound. If
    /// a positive max is now below the new min, max is raised to min: a min of 500 with a max of
    /// 200 leaves both at 500. A max of 0 stays unbounded.
    /// </summary>
    public void OnMinVallenoChanged(string min)
    {
        long.TryParse(min, out minVallenoPrice);
        if (maxVallenoPrice > 0 && maxVallenoPrice < minVallenoPrice)
        {
            maxVallenoPrice = minVallenoPrice;
        }

        marketView.ApplyFilters();
        Refresh();
    }

    /// <summary>
    /// The parameter holds the max text. A max below the current min is raised to min, so typing
    /// 200 while min is 500 stores 500, and 0 or unparsable text removes the upper bound.
    /// </summary>
    public void OnMaxVallenoChanged(string min)
    {
        long.TryParse(min, out maxVallenoPrice);
        if (maxVallenoPrice > 0 && maxVallenoPrice < minVallenoPrice)
        {
            maxVallenoPrice = minVallenoPrice;
        }

        marketView.ApplyFilters();
        Refresh();
    }

    /// <summary>
    /// Indices 3–6 and 15 map to collector, 13 to legendary, and every other index, including
    /// values outside 0–16, to common. ShouldDisable consults this only for indices 3–6, 13 and 15.
    /// </summary>
    private RarityConfig.RARITIES GetEditionRarityRequired(int index)
    {
        if (index == 3 || index == 4 || index == 5 || index == 6 || index == 15) return RarityConfig.RARITIES.COLLECTOR;
        else if (index == 13) return RarityConfig.RARITIES.LEGENDARY;
        else return RarityConfig.RARITIES.COMMON;
    }

    /// <summary>
    /// Gives a short state code per index, used for names, icons and the "rp" unlock check in
    /// OnEdition. Indices 0 and 1, and any index outside 0–16, give an empty string.
    /// </summary>
    public string GetEditionStateRequired(int index)
    {
        switch (index)
        {
            case 0: return "";
            case 1: return "";
            case 2: return "p";
            case 3: return "p";
            case 4: return "m1";
            case 5: return "m2";
            case 6: return "m3";
            case 7: return "i";
            case 8: return "m1";
            case 9: return "m1";
            case 10: return "m1";
            case 11: return "m1";
            case 12: return "m1";
            case 13: return "m1";
            case 14: return "s";
            case 15: return "s";
            case 16: return "rp";
        }
        return "";
    }

    /// <summary>
    /// The five flag lookups share one shape: indices 1 and 2 set all five, and each of 8 to 12
    /// sets exactly one (8 meteora, 9 leader, 10 oculus, 11 noel, 12 miss). Index 16 and any
    /// unlisted value fall through to false. This one is checked against IsMeteora for indices
    /// 3–13.
    /// </summary>
    private bool GetMeteora(int index)
    {
        switch (index)
        {
            case 0: return false;
            case 1: return true;
            case 2: return true;
            case 3: return false;
            case 4: return false;
            case 5: return false;
            case 6: return false;
            case 7: return false;
            case 8: return true;
            case 9: return false;
            case 10: return false;
            case 11: return false;
            case 12: return false;
            case 13: return false;
            case 14: return false;
            case 15: return false;
        }

        return false;
    }

    /// <summary>
    /// True for indices 1, 2 and 9 only, and checked against IsLeader for indices 3–13.
    /// </summary>
    private bool GetLeader(int index)
    {
        switch (index)
        {
            case 0: return false;
            case 1: return true;
            case 2: return true;
            case 3: return false;
            case 4: return false;
            case 5: return false;
            case 6: return false;
            case 7: return false;
            case 8: return false;
            case 9: return true;
            case 10: return false;
            case 11: return false;
            case 12: return false;
            case 13: return false;
            case 14: return false;
            case 15: return false;
        }

        return false;
    }

    /// <summary>
    /// True for indices 1, 2 and 10 only, and checked against IsOculus for indices 3–13.
    /// </summary>
    private bool GetOculus(int index)
    {
        switch (index)
        {
            case 0: return false;
            case 1: return true;
            case 2: return true;
            case 3: return false;
            case 4: return false;
            case 5: return false;
            case 6: return false;
            case 7: return false;
            case 8: return false;
            case 9: return false;
            case 10: return true;
            case 11: return false;
            case 12: return false;
            case 13: return false;
            case 14: return false;
            case 15: return false;
        }

        return false;
    }

    /// <summary>
    /// True for indices 1, 2 and 11 only, and checked against IsNoel for indices 3–13.
    /// </summary>
    private bool GetNoel(int index)
    {
        switch (index)
        {
            case 0: return false;
            case 1: return true;
            case 2: return true;
            case 3: return false;
            case 4: return false;
            case 5: return false;
            case 6: return false;
            case 7: return false;
            case 8: return false;
            case 9: return false;
            case 10: return false;
            case 11: return true;
            case 12: return false;
            case 13: return false;
            case 14: return false;
            case 15: return false;
        }

        return false;
    }

    /// <summary>
    /// True for indices 1, 2 and 12 only, and checked against IsMiss for indices 3–13.
    /// </summary>
    private bool GetMiss(int index)
    {
        switch (index)
        {
            case 0: return false;
            case 1: return true;
            case 2: return true;
            case 3: return false;
            case 4: return false;
            case 5: return false;
            case 6: return false;
            case 7: return false;
            case 8: return false;
            case 9: return false;
            case 10: return false;
            case 11: return false;
            case 12: return true;
            case 13: return false;
            case 14: return false;
            case 15: return false;
        }

        return false;
    }
}
