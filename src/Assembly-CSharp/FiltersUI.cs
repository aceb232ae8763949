/*
 * Builds the filter and sort panel for a card collection screen and applies its settings to a list
 * of cards. Each user action (a popup choice, a slider move or a rarity toggle) writes one private
 * field, asks collectionView to re-run ApplyFiltersAndShowCards, and then calls Refresh so the
 * labels, icons and sliders show the new state. FilterCards is the entry point that turns those
 * fields into a result: it narrows the list by clan, drops every card for which ShouldDisable
 * returns true, sorts the rest, and hands the list to a callback. The edition filter is a single
 * index from 0 to 16, decoded by the private Get* methods into a required rarity, a state string
 * and five flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI.Extensions;

/// <summary>
/// Holds the filter state as plain fields, so the choices survive while the panel is disabled and
/// are shown again by OnEnable.
/// </summary>
public class FiltersUI : MonoBehaviour
{
	/// <summary>
	/// Every handler calls ApplyFiltersAndShowCards on this view after changing a field, so it must
	/// be assigned in the inspector.
	/// </summary>
	[SerializeField]
	private CollectionView collectionView;

	[Header("Filters Button")]
	[SerializeField]
	private GameObject filtersBtn;

	[Header("Displayed evolutions")]
	[SerializeField]
	private TextMeshProUGUI displayedEvolutionsText;

	[Header("Active Boost")]
	[SerializeField]
	private TextMeshProUGUI activeBoostText;

	[Header("Sort by button")]
	[SerializeField]
	private TextMeshProUGUI sortByButtonText;

	[SerializeField]
	private GameObject sortByButtonArrow;

	[Header("Owned button")]
	[SerializeField]
	private TextMeshProUGUI ownedButtonText;

	[Header("Edition button")]
	[SerializeField]
	private TextMeshProUGUI editionButtonText;

	[SerializeField]
	private UnityEngine.UI.Image editionImg;

	[Header("Formats button")]
	[SerializeField]
	private TextMeshProUGUI formatsButtonText;

	[Header("Formats button")]
	[SerializeField]
	private UnityEngine.UI.Image formatInvalidImg;

	[Header("Formats button")]
	[SerializeField]
	private UnityEngine.UI.Image formatValidImg;

	[Header("Power slider")]
	[SerializeField]
	private RangeSlider powerSlider;

	[SerializeField]
	private TextMeshProUGUI powerMinText;

	[SerializeField]
	private TextMeshProUGUI powerMaxText;

	[Header("Damages slider")]
	[SerializeField]
	private RangeSlider damagesSlider;

	[SerializeField]
	private TextMeshProUGUI damagesMinText;

	[SerializeField]
	private TextMeshProUGUI damagesMaxText;

	[Header("Stars slider")]
	[SerializeField]
	private RangeSlider starsSlider;

	[SerializeField]
	private TextMeshProUGUI starsMinText;

	[SerializeField]
	private TextMeshProUGUI starsMaxText;

	[Header("Rarities buttons")]
	[SerializeField]
	private UnityEngine.UI.Image commonImg;

	[SerializeField]
	private UnityEngine.UI.Image uncommonImg;

	[SerializeField]
	private UnityEngine.UI.Image rareImg;

	[SerializeField]
	private UnityEngine.UI.Image legendaryImg;

	[SerializeField]
	private UnityEngine.UI.Image collectorImg;

	[Header("FormatsUI")]
	[SerializeField]
	private FormatsUI formatsUI;

	[SerializeField]
	private TMP_InputField searchInputField;

	/// <summary>
	/// The index fields are popup positions: 0, 1 and 2 for evolutions, boost and owned, and 0 to 4
	/// for sort. Their numbering must match the case labels in ShouldDisable, FilterCards and
	/// Refresh.
	/// </summary>
	private int displayedEvolutionsIndex;

	private int activeBoostIndex;

	private int sortByIndex;

	private bool sortByDesc;

	/// <summary>
	/// The default of 1 means the panel starts by showing only owned cards.
	/// </summary>
	private int ownedIndex = 1;

	private int editionIndex;

	/// <summary>
	/// The range defaults of 1 to 9 for power and damages and 1 to 5 for stars match the extremes
	/// tested in Refresh when it resizes the labels.
	/// </summary>
	private int powerMin = 1;

	private int powerMax = 9;

	private int damagesMin = 1;

	private int damagesMax = 9;

	private int starsMin = 1;

	private int starsMax = 5;

	private long minVallenoPrice;

	private long maxVallenoPrice;

	/// <summary>
	/// When one of these is false, ShouldDisable hides cards of that rarity and Refresh greys its
	/// button.
	/// </summary>
	private bool showCommons = true;

	private bool showUncommons = true;

	private bool showRares = true;

	private bool showLegendaries = true;

	private bool showCollectors = true;

	public GameObject FiltersBtn => filtersBtn;

	public TextMeshProUGUI FormatsButtonText => formatsButtonText;

	public UnityEngine.UI.Image FormatInvalidImg => formatInvalidImg;

	public UnityEngine.UI.Image FormatValidImg => formatValidImg;

	public FormatsUI FormatsUI => formatsUI;

	public TMP_InputField SearchInputField => searchInputField;

	/// <summary>
	/// Refresh pushes the retained field values back onto the widgets each time the panel is shown.
	/// </summary>
	protected void OnEnable()
	{
		Refresh();
	}

	/// <summary>
	/// A clan ID of 0 keeps cards from every clan. The callback receives a new list, and the
	/// caller's list is not changed.
	/// </summary>
	public void FilterCards(Clan clan, List<CardInCollection> cards, Action<List<CardInCollection>> onCardsFiltered)
	{
		List<CardInCollection> list = new List<CardInCollection>();
		if (clan.ID == 0)
		{
			foreach (CardInCollection card in cards)
			{
				if (!ShouldDisable(card))
				{
					list.Add(card);
				}
			}
		}
		else
		{
			foreach (CardInCollection item in from c in cards
				where c.Card.ClanID == clan.ID
				select c)
			{
				if (!ShouldDisable(item))
				{
					list.Add(item);
				}
			}
		}
		// Each LINQ orderby is a stable sort, so cards that tie keep their filtered order. A
		// sortByIndex outside 0 to 4 leaves the list unsorted.
		switch (sortByIndex)
		{
		case 0:
			if (sortByDesc)
			{
				list = (from c in list
					orderby c.Card.Name descending
					select c).ToList();
			}
			else
			{
				list = (from c in list
					orderby c.Card.Name
					select c).ToList();
			}
			break;
		case 1:
			if (sortByDesc)
			{
				list = (from c in list
					orderby c.Card.Rarity descending
					select c).ToList();
			}
			else
			{
				list = (from c in list
					orderby c.Card.Rarity
					select c).ToList();
			}
			break;
		case 2:
			if (sortByDesc)
			{
				list = (from c in list
					orderby c.GetEvo().Power descending
					select c).ToList();
			}
			else
			{
				list = (from c in list
					orderby c.GetEvo().Power
					select c).ToList();
			}
			break;
		case 3:
			if (sortByDesc)
			{
				list = (from c in list
					orderby c.GetEvo().Damages descending
					select c).ToList();
			}
			else
			{
				list = (from c in list
					orderby c.GetEvo().Damages
					select c).ToList();
			}
			break;
		case 4:
			if (sortByDesc)
			{
				list = (from c in list
					orderby c.Card.CollectionData.TotalOwned descending
					select c).ToList();
			}
			else
			{
				list = (from c in list
					orderby c.Card.CollectionData.TotalOwned
					select c).ToList();
			}
			break;
		}
		// The callback runs synchronously before FilterCards returns. A null callback means the
		// result is discarded.
		if (onCardsFiltered != null)
		{
			onCardsFiltered(list);
		}
	}

	/// <summary>
	/// Returns true to hide a card, checking the rules in turn and stopping at the first one that
	/// fails. A card is kept only if it passes every active rule: edition, search, owned, power,
	/// damages, stars, rarity, evolution and boost.
	/// </summary>
	public bool ShouldDisable(CardInCollection card)
	{
		// Editions 3 to 6 accept only COLLECTOR cards, because GetEditionRarityRequired returns
		// COLLECTOR for those indices.
		if (editionIndex == 3 || editionIndex == 4 || editionIndex == 5 || editionIndex == 6)
		{
			if (card.Card.Rarity != GetEditionRarityRequired(editionIndex))
			{
				return true;
			}
		}
		// Edition 13 accepts only LEGENDARY cards, edition 14 rejects COLLECTOR cards, and edition
		// 15 accepts only COLLECTOR cards.
		if (editionIndex == 13 && card.Card.Rarity != GetEditionRarityRequired(editionIndex))
		{
			return true;
		}
		if (editionIndex == 14 && card.Card.Rarity == RarityConfig.RARITIES.COLLECTOR)
		{
			return true;
		}
		if (editionIndex == 15 && card.Card.Rarity != GetEditionRarityRequired(editionIndex))
		{
			return true;
		}
		// Any edition other than 0 also requires an exact match on the state string. For edition 1
		// that string is "", so cards with any other state are hidden.
		if (editionIndex != 0 && !card.State.Equals(GetEditionStateRequired(editionIndex)))
		{
			return true;
		}
		// Above index 2, each of the five flags must equal the flag decoded from the edition.
		// Editions 8 to 12 each set exactly one flag, so for example edition 9 keeps leader cards
		// that have none of the other four flags. Editions 1 and 2 skip these flag checks.
		if (editionIndex > 2 && card.Card.IsMeteora != GetMeteora(editionIndex))
		{
			return true;
		}
		if (editionIndex > 2 && card.Card.IsLeader != GetLeader(editionIndex))
		{
			return true;
		}
		if (editionIndex > 2 && card.Card.IsOculus != GetOculus(editionIndex))
		{
			return true;
		}
		if (editionIndex > 2 && card.Card.IsNoel != GetNoel(editionIndex))
		{
			return true;
		}
		if (editionIndex > 2 && card.Card.IsMiss != GetMiss(editionIndex))
		{
			return true;
		}
		// A non-empty search keeps a card if the text appears, ignoring case, in its name, its
		// clan's name, its current ability description or its clan's current bonus description. An
		// empty field skips this test.
		if (!searchInputField.text.Equals("") && !card.Card.Name.Contains(searchInputField.text, StringComparison.OrdinalIgnoreCase) && !card.Card.Clan.Name.Contains(searchInputField.text, StringComparison.OrdinalIgnoreCase) && !card.GetEvo().GetCurrentAbility().Description.Contains(searchInputField.text, StringComparison.OrdinalIgnoreCase) && !card.Card.Clan.GetCurrentBonus().Description.Contains(searchInputField.text, StringComparison.OrdinalIgnoreCase))
		{
			return true;
		}
		// The owned count is taken for this card's own level and state, so each evolution of a
		// card is judged on its own.
		if (ownedIndex == 1 && card.Card.CollectionData.GetOwnedForLevel(card.Level, card.State) <= 0)
		{
			return true;
		}
		if (ownedIndex == 2 && card.Card.CollectionData.GetOwnedForLevel(card.Level, card.State) > 0)
		{
			return true;
		}
		// The power and damages bounds are inclusive. With powerMin 3 and powerMax 5, a power of 5
		// is kept and a power of 6 is hidden.
		if (card.GetEvo().Power < powerMin || card.GetEvo().Power > powerMax)
		{
			return true;
		}
		if (card.GetEvo().Damages < damagesMin || card.GetEvo().Damages > damagesMax)
		{
			return true;
		}
		// The lower star bound is tested against card.Level and the upper bound against the
		// evolution's Level.
		if (card.Level < starsMin || card.GetEvo().Level > starsMax)
		{
			return true;
		}
		if (!showCommons && card.Card.Rarity == RarityConfig.RARITIES.COMMON)
		{
			return true;
		}
		if (!showUncommons && card.Card.Rarity == RarityConfig.RARITIES.UNCOMMON)
		{
			return true;
		}
		if (!showRares && card.Card.Rarity == RarityConfig.RARITIES.RARE)
		{
			return true;
		}
		if (!showLegendaries && card.Card.Rarity == RarityConfig.RARITIES.LEGENDARY)
		{
			return true;
		}
		if (!showCollectors && card.Card.Rarity == RarityConfig.RARITIES.COLLECTOR)
		{
			return true;
		}
		// "Best evolution only" uses the state required by the current edition. Under edition 0
		// that state is "".
		if (displayedEvolutionsIndex == 1)
		{
			// If any copy in that state is owned, only the level equal to the highest owned level
			// is kept. For example, with levels 2 and 4 owned, only level 4 shows.
			if (card.Card.CollectionData.GetOwnedForState(GetEditionStateRequired(editionIndex)) > 0)
			{
				if (card.Level != card.Card.CollectionData.GetHighestOwnedForState(GetEditionStateRequired(editionIndex)))
				{
					return true;
				}
			}
			else if (card.Level < card.Card.LevelMax)
			{
				// If no copy in that state is owned, only the top evolution at LevelMax is kept.
				return true;
			}
		}
		else if (displayedEvolutionsIndex == 2 && card.Level >= card.Card.LevelMax)
		{
			return true;
		}
		// A boost counts as active only while its EndTimestamp is strictly later than
		// AcuteUtils.Timestamp. An entry that has expired is treated the same as no entry.
		if (activeBoostIndex == 1)
		{
			if (!CardsDB.Instance.CardsBoosts.ContainsKey(card.Card.ID) || CardsDB.Instance.CardsBoosts[card.Card.ID].EndTimestamp <= AcuteUtils.Timestamp)
			{
				return true;
			}
		}
		else if (activeBoostIndex == 2 && CardsDB.Instance.CardsBoosts.ContainsKey(card.Card.ID) && CardsDB.Instance.CardsBoosts[card.Card.ID].EndTimestamp > AcuteUtils.Timestamp)
		{
			return true;
		}
		// False means the card passed every active filter.
		return false;
	}

	/// <summary>
	/// Refresh only writes to UI elements and never re-filters, which is why each handler calls
	/// ApplyFiltersAndShowCards separately.
	/// </summary>
	public void Refresh()
	{
		switch (displayedEvolutionsIndex)
		{
		case 0:
			displayedEvolutionsText.GetComponent<Translatable>().T_Start("All evolutions").Translate();
			break;
		case 1:
			displayedEvolutionsText.GetComponent<Translatable>().T_Start("Best evolution only").Translate();
			break;
		case 2:
			displayedEvolutionsText.GetComponent<Translatable>().T_Start("To evolve only").Translate();
			break;
		}
		switch (activeBoostIndex)
		{
		case 0:
			activeBoostText.GetComponent<Translatable>().T_Start("With and without boost").Translate();
			break;
		case 1:
			activeBoostText.GetComponent<Translatable>().T_Start("With boost only").Translate();
			break;
		case 2:
			activeBoostText.GetComponent<Translatable>().T_Start("Without boost only").Translate();
			break;
		}
		switch (sortByIndex)
		{
		case 0:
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
		// The arrow turns to -90 degrees for descending order and to 90 degrees for ascending
		// order.
		if (sortByDesc)
		{
			sortByButtonArrow.transform.localRotation = Quaternion.Euler(0f, 0f, -90f);
		}
		else
		{
			sortByButtonArrow.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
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
		// When an edition is chosen, the label text comes from RarityConfig.GetStateName as a
		// string that is not a translation key, passed through X_Start, unlike the fixed labels
		// above.
		if (editionIndex == 0)
		{
			editionButtonText.GetComponent<Translatable>().T_Start("All").Translate();
		}
		else
		{
			editionButtonText.GetComponent<Translatable>().X_Start(RarityConfig.GetStateName(GetEditionRarityRequired(editionIndex), GetEditionStateRequired(editionIndex), GetMeteora(editionIndex), GetLeader(editionIndex), GetOculus(editionIndex), GetNoel(editionIndex), GetMiss(editionIndex))).Translate();
		}
		// The icon is set for edition 0 as well, using the values decoded for index 0.
		editionImg.sprite = CommonAssetsMng.Instance.GetStateIcon(GetEditionRarityRequired(editionIndex), GetEditionStateRequired(editionIndex), GetMeteora(editionIndex), GetLeader(editionIndex), GetOculus(editionIndex), GetNoel(editionIndex), GetMiss(editionIndex));
		// Setting LowValue and HighValue here makes the sliders match the fields after a change or
		// after OnEnable.
		powerSlider.LowValue = powerMin;
		powerSlider.HighValue = powerMax;
		powerMinText.text = powerMin.ToString();
		powerMaxText.text = powerMax.ToString();
		// When both thumbs sit at the top end (min at 9), the max label is collapsed to zero
		// width. When both sit at the bottom end (max at 1), the min label is collapsed. Otherwise
		// both labels are 90 wide. The damages and stars blocks follow the same pattern, with 5 as
		// the top end for stars.
		if (powerMin >= 9)
		{
			powerMinText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(90f, powerMinText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
			powerMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(0f, powerMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
		}
		else if (powerMax <= 1)
		{
			powerMinText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(0f, powerMinText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
			powerMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(90f, powerMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
		}
		else
		{
			powerMinText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(90f, powerMinText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
			powerMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(90f, powerMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
		}
		damagesSlider.LowValue = damagesMin;
		damagesSlider.HighValue = damagesMax;
		damagesMinText.text = damagesMin.ToString();
		damagesMaxText.text = damagesMax.ToString();
		if (damagesMin >= 9)
		{
			damagesMinText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(90f, damagesMinText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
			damagesMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(0f, damagesMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
		}
		else if (damagesMax <= 1)
		{
			damagesMinText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(0f, damagesMinText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
			damagesMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(90f, damagesMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
		}
		else
		{
			damagesMinText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(90f, damagesMinText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
			damagesMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(90f, damagesMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
		}
		starsSlider.LowValue = starsMin;
		starsSlider.HighValue = starsMax;
		starsMinText.text = starsMin.ToString();
		starsMaxText.text = starsMax.ToString();
		if (starsMin >= 5)
		{
			starsMinText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(90f, starsMinText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
			starsMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(0f, starsMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
		}
		else if (starsMax <= 1)
		{
			starsMinText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(0f, starsMinText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
			starsMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(90f, starsMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
		}
		else
		{
			starsMinText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(90f, starsMinText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
			starsMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(90f, starsMaxText.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
		}
		// A hidden rarity is shown with its icon tinted to a 0.3 grey.
		commonImg.color = (showCommons ? Color.white : new Color(0.3f, 0.3f, 0.3f));
		uncommonImg.color = (showUncommons ? Color.white : new Color(0.3f, 0.3f, 0.3f));
		rareImg.color = (showRares ? Color.white : new Color(0.3f, 0.3f, 0.3f));
		legendaryImg.color = (showLegendaries ? Color.white : new Color(0.3f, 0.3f, 0.3f));
		collectorImg.color = (showCollectors ? Color.white : new Color(0.3f, 0.3f, 0.3f));
	}

	/// <summary>
	/// The popup passes back the position of the chosen option, and that position is stored
	/// directly as displayedEvolutionsIndex. The order of the options must therefore stay aligned
	/// with the cases used in ShouldDisable and Refresh.
	/// </summary>
	public void OnDisplayedEvolution()
	{
		Dictionary<string, Sprite> options = new Dictionary<string, Sprite>
		{
			{
				T._("All evolutions"),
				null
			},
			{
				T._("Best evolution only"),
				null
			},
			{
				T._("To evolve only"),
				null
			}
		};
		// The current index is passed in so that the popup opens on the active choice.
		GenericSelectorPopup.Instance.ShowOptions(options, displayedEvolutionsIndex, delegate(int dEI)
		{
			displayedEvolutionsIndex = dEI;
			collectionView.ApplyFiltersAndShowCards();
			Refresh();
		});
	}

	public void OnActiveBoost()
	{
		Dictionary<string, Sprite> options = new Dictionary<string, Sprite>
		{
			{
				T._("With and without boost"),
				null
			},
			{
				T._("With boost only"),
				null
			},
			{
				T._("Without boost only"),
				null
			}
		};
		// The choice maps to activeBoostIndex in the same way: 0 means no boost filter, 1 keeps
		// only boosted cards and 2 hides boosted cards.
		GenericSelectorPopup.Instance.ShowOptions(options, activeBoostIndex, delegate(int aBI)
		{
			activeBoostIndex = aBI;
			collectionView.ApplyFiltersAndShowCards();
			Refresh();
		});
	}

	/// <summary>
	/// Only updates the field and the label. It does not call ApplyFiltersAndShowCards, so the card
	/// list changes only when the caller or a later action re-runs the filters.
	/// </summary>
	public void ForceToEvolveOnly()
	{
		displayedEvolutionsIndex = 2;
		Refresh();
	}

	public void OnSortBy()
	{
		Dictionary<string, Sprite> options = new Dictionary<string, Sprite>
		{
			{
				T._("Name"),
				null
			},
			{
				T._("Rarity"),
				null
			},
			{
				T._("Power"),
				null
			},
			{
				T._("Damages"),
				null
			},
			{
				T._("Nb. Owned"),
				null
			}
		};
		// The position of the chosen option becomes sortByIndex, which selects the sort key in
		// FilterCards.
		GenericSelectorPopup.Instance.ShowOptions(options, sortByIndex, delegate(int dEI)
		{
			sortByIndex = dEI;
			collectionView.ApplyFiltersAndShowCards();
			Refresh();
		});
	}

	/// <summary>
	/// Flips the sort direction without changing the sort key.
	/// </summary>
	public void OnSortByArrow()
	{
		sortByDesc = !sortByDesc;
		collectionView.ApplyFiltersAndShowCards();
		Refresh();
	}

	public void OnOwned()
	{
		Dictionary<string, Sprite> options = new Dictionary<string, Sprite>
		{
			{
				T._("All"),
				null
			},
			{
				T._("Owned"),
				null
			},
			{
				T._("Missing"),
				null
			}
		};
		// 0 shows all cards, 1 shows only cards owned at that level and 2 shows only cards not
		// owned at that level.
		GenericSelectorPopup.Instance.ShowOptions(options, ownedIndex, delegate(int oI)
		{
			ownedIndex = oI;
			collectionView.ApplyFiltersAndShowCards();
			Refresh();
		});
	}

	/// <summary>
	/// Builds the edition popup from only the editions the player has unlocked, so popup positions
	/// and edition indices can differ.
	/// </summary>
	public void OnEdition()
	{
		// editionIndices maps each popup position to an edition index. Without "savage" and with
		// "rampage" unlocked, it holds 0 to 13 and then 16, so position 14 selects edition 16.
		List<int> editionIndices = new List<int> { 0 };
		Dictionary<string, Sprite> dictionary = new Dictionary<string, Sprite>
		{
			{
				T._("All"),
				CommonAssetsMng.Instance.GetStateIcon(GetEditionRarityRequired(0), GetEditionStateRequired(0), GetMeteora(0), GetLeader(0), GetOculus(0), GetNoel(0), GetMiss(0))
			}
		};
		// The loop bound of 16 matches the highest case in the Get* decoders.
		for (int i = 1; i <= 16; i++)
		{
			// Editions 14 and 15 are listed only when the "savage" skin is unlocked.
			if (i != 14 || GameMng.Instance.ClientParameters.UnlockedSkins.Contains("savage"))
			{
				if (i != 15 || GameMng.Instance.ClientParameters.UnlockedSkins.Contains("savage"))
				{
					// Any edition whose state is "rp" (edition 16) is listed only when the
					// "rampage" skin is unlocked.
					if (!GetEditionStateRequired(i).Equals("rp") || GameMng.Instance.ClientParameters.UnlockedSkins.Contains("rampage"))
					{
						// Dictionary.Add throws on a duplicate key, so each listed edition must
						// produce a distinct state name, and none may equal the translated "All".
						dictionary.Add(RarityConfig.GetStateName(GetEditionRarityRequired(i), GetEditionStateRequired(i), GetMeteora(i), GetLeader(i), GetOculus(i), GetNoel(i), GetMiss(i)), (i == 0) ? null : CommonAssetsMng.Instance.GetStateIcon(GetEditionRarityRequired(i), GetEditionStateRequired(i), GetMeteora(i), GetLeader(i), GetOculus(i), GetNoel(i), GetMiss(i)));
						editionIndices.Add(i);
					}
				}
			}
		}
		// If the current edition is not in the list, IndexOf returns -1 and Mathf.Max makes the
		// popup open on position 0.
		GenericSelectorPopup.Instance.ShowOptions(dictionary, Mathf.Max(0, editionIndices.IndexOf(editionIndex)), delegate(int eD)
		{
			// The popup position is turned back into a real edition index through editionIndices
			// before it is stored.
			editionIndex = editionIndices[eD];
			collectionView.ApplyFiltersAndShowCards();
			Refresh();
		});
	}

	/// <summary>
	/// Only shows or hides the formats panel. No card filter is changed here.
	/// </summary>
	public void OnFormats()
	{
		formatsUI.gameObject.SetActive(true);
	}

	public void OnCloseFormats()
	{
		formatsUI.gameObject.SetActive(false);
	}

	/// <summary>
	/// The float slider values are cut toward zero by the int cast, so 3.7 becomes 3. The card list
	/// is then re-filtered and the labels are redrawn.
	/// </summary>
	public void OnPower(float min, float max)
	{
		powerMin = (int)min;
		powerMax = (int)max;
		collectionView.ApplyFiltersAndShowCards();
		Refresh();
	}

	public void OnDamages(float min, float max)
	{
		damagesMin = (int)min;
		damagesMax = (int)max;
		collectionView.ApplyFiltersAndShowCards();
		Refresh();
	}

	/// <summary>
	/// Stars follow the same truncation and refresh order as power and damages.
	/// </summary>
	public void OnStars(float min, float max)
	{
		starsMin = (int)min;
		starsMax = (int)max;
		collectionView.ApplyFiltersAndShowCards();
		Refresh();
	}

	/// <summary>
	/// Each rarity handler flips its flag, so a second click undoes the first.
	/// </summary>
	public void OnCommon()
	{
		showCommons = !showCommons;
		collectionView.ApplyFiltersAndShowCards();
		Refresh();
	}

	public void OnUncommon()
	{
		showUncommons = !showUncommons;
		collectionView.ApplyFiltersAndShowCards();
		Refresh();
	}

	public void OnRare()
	{
		showRares = !showRares;
		collectionView.ApplyFiltersAndShowCards();
		Refresh();
	}

	public void OnLegendary()
	{
		showLegendaries = !showLegendaries;
		collectionView.ApplyFiltersAndShowCards();
		Refresh();
	}

	public void OnCollector()
	{
		showCollectors = !showCollectors;
		collectionView.ApplyFiltersAndShowCards();
		Refresh();
	}

	/// <summary>
	/// Returns COLLECTOR for editions 3 to 6 and 15, LEGENDARY for 13, and COMMON for every other
	/// index. ShouldDisable uses this value only for editions 3 to 6, 13 and 15, while Refresh and
	/// OnEdition pass it on for the name and icon lookups.
	/// </summary>
	private RarityConfig.RARITIES GetEditionRarityRequired(int index)
	{
		if (index == 3 || index == 4 || index == 5 || index == 6 || index == 15)
		{
			return RarityConfig.RARITIES.COLLECTOR;
		}
		if (index == 13)
		{
			return RarityConfig.RARITIES.LEGENDARY;
		}
		return RarityConfig.RARITIES.COMMON;
	}

	/// <summary>
	/// Maps an edition index to the state string a card must have. Index 0, index 1 and any value
	/// outside 1 to 16 all give "". Several editions share "m1" and differ only in rarity or flags.
	/// </summary>
	private string GetEditionStateRequired(int index)
	{
		return index switch
		{
			1 => "", 
			2 => "p", 
			3 => "p", 
			4 => "m1", 
			5 => "m2", 
			6 => "m3", 
			7 => "i", 
			8 => "m1", 
			9 => "m1", 
			10 => "m1", 
			11 => "m1", 
			12 => "m1", 
			13 => "m1", 
			14 => "s", 
			15 => "s", 
			16 => "rp", 
			_ => "", 
		};
	}

	/// <summary>
	/// Indices 1 and 2 return true in this decoder and in the four below it. Those values reach
	/// only the name and icon lookups, because ShouldDisable checks the flags only above index 2.
	/// Index 8 is the only index above 2 that sets this flag.
	/// </summary>
	private bool GetMeteora(int index)
	{
		return index switch
		{
			1 => true, 
			2 => true, 
			3 => false, 
			4 => false, 
			5 => false, 
			6 => false, 
			7 => false, 
			8 => true, 
			9 => false, 
			10 => false, 
			11 => false, 
			12 => false, 
			13 => false, 
			14 => false, 
			15 => false, 
			16 => false, 
			_ => false, 
		};
	}

	/// <summary>
	/// Above index 2, only index 9 sets this flag.
	/// </summary>
	private bool GetLeader(int index)
	{
		return index switch
		{
			1 => true, 
			2 => true, 
			3 => false, 
			4 => false, 
			5 => false, 
			6 => false, 
			7 => false, 
			8 => false, 
			9 => true, 
			10 => false, 
			11 => false, 
			12 => false, 
			13 => false, 
			14 => false, 
			15 => false, 
			16 => false, 
			_ => false, 
		};
	}

	/// <summary>
	/// Above index 2, only index 10 sets this flag.
	/// </summary>
	private bool GetOculus(int index)
	{
		return index switch
		{
			1 => true, 
			2 => true, 
			3 => false, 
			4 => false, 
			5 => false, 
			6 => false, 
			7 => false, 
			8 => false, 
			9 => false, 
			10 => true, 
			11 => false, 
			12 => false, 
			13 => false, 
			14 => false, 
			15 => false, 
			16 => false, 
			_ => false, 
		};
	}

	/// <summary>
	/// Above index 2, only index 11 sets this flag.
	/// </summary>
	private bool GetNoel(int index)
	{
		return index switch
		{
			1 => true, 
			2 => true, 
			3 => false, 
			4 => false, 
			5 => false, 
			6 => false, 
			7 => false, 
			8 => false, 
			9 => false, 
			10 => false, 
			11 => true, 
			12 => false, 
			13 => false, 
			14 => false, 
			15 => false, 
			16 => false, 
			_ => false, 
		};
	}

	/// <summary>
	/// Above index 2, only index 12 sets this flag.
	/// </summary>
	private bool GetMiss(int index)
	{
		return index switch
		{
			1 => true, 
			2 => true, 
			3 => false, 
			4 => false, 
			5 => false, 
			6 => false, 
			7 => false, 
			8 => false, 
			9 => false, 
			10 => false, 
			11 => false, 
			12 => true, 
			13 => false, 
			14 => false, 
			15 => false, 
			16 => false, 
			_ => false, 
		};
	}
}
