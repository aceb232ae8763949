/*
 * One rule of a deck format, named by the server, carrying a scalar value or an integer list.
 * IsDeckGood checks a deck's working card list against the single rule picked by name. FilterCards
 * and IsCardExcluded apply only the ban, character-list and clan-list rules to collection cards.
 * Names these methods do not recognise impose nothing: IsDeckGood returns true, and nothing is
 * filtered or excluded. The list rules read valueList, which SetSpecificData fills only when the
 * value arrives as a list.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
public class Criteria : ServerObject
{
    //GENERATED DATA
    private string name;
    private string description;
    private object value;
    private List<int> valueList;
    #region Properties
    public string Name
    {
        get { return name; }
    }
    public string Description
    {
        get { return description; }
    }
    public object Value
    {
        get { return value; }
    }
    public List<int> ValueList
    {
        get { return valueList; }
    }
    #endregion
    //GENERATED CONSTRUCTOR
    public Criteria(Data data)
    {
        SetData(data);
    }

    protected override void SetSpecificData(string key, object value)
    {
        if (key.Equals("value"))
        {
            // Only list values fill valueList, converted with Convert.ToInt32. Scalar rules
            // instead convert value with Convert.ToInt32 each time they are checked.
            if (value is List<object>)
            {
                valueList = new List<int>();
                foreach (object v in (value as List<object>))
                {
                    valueList.Add(Convert.ToInt32(v));
                }
            }
        }
        base.SetSpecificData(key, value);
    }

    public bool IsDeckGood(Deck deck)
    {
        // A deck with no working list fails every rule, including names not handled below.
        if (deck.TemporaryCharacters == null)
        {
            return false;
        }
        if (name.Equals("min_characters"))
        {
            // The min and max rules compare the card count or star total with value. Stars is the
            // sum of card levels, so max_stars 10 rejects a deck whose levels add up to 11.
            if (Convert.ToInt32(value) > deck.TemporaryCharacters.Count)
            {
                return false;
            }
        }
        if (name.Equals("max_characters"))
        {
            if (Convert.ToInt32(value) < deck.TemporaryCharacters.Count)
            {
                return false;
            }
        }
        if (name.Equals("min_stars"))
        {
            if (Convert.ToInt32(value) > deck.Stars)
            {
                return false;
            }
        }
        if (name.Equals("max_stars"))
        {
            if (Convert.ToInt32(value) < deck.Stars)
            {
                return false;
            }
        }
        if (name.Equals("max_level1_characters"))
        {
            // Counts cards at level 1 or below and fails as soon as the count passes the limit;
            // with value 2, the third such card returns false.
            int level1NbCards = 0;
            foreach (CardInDeck card in deck.TemporaryCharacters)
            {
                if (card.Level <= 1)
                {
                    level1NbCards++;
                    if (level1NbCards > Convert.ToInt32(value))
                    {
                        return false;
                    }
                }
            }
        }
        if (name.Equals("max_level5_characters"))
        {
            int level5NbCards = 0;
            foreach (CardInDeck card in deck.TemporaryCharacters)
            {
                // Same early exit as the level 1 rule, counting cards at level 5 or above.
                if (card.Level >= 5)
                {
                    level5NbCards++;
                    if (level5NbCards > Convert.ToInt32(value))
                    {
                        return false;
                    }
                }
            }
        }
        if (name.Equals("exclude_elo_forbidden"))
        {
            foreach (CardInDeck card in deck.TemporaryCharacters)
            {
                // Either ban flag on any single card fails the rule.
                if (card.EFCBanned || card.EFCTempBanned)
                {
                    return false;
                }
            }
        }
        if (name.Equals("no_doubles"))
        {
            // Doubles are judged by card ID alone, so the same character at two levels or states
            // is still a double.
            List<int> usedCardID = new List<int>();
            foreach (CardInDeck card in deck.TemporaryCharacters)
            {
                if (usedCardID.Contains(card.ID))
                {
                    return false;
                }
                usedCardID.Add(card.ID);
            }
        }
        if (name.Equals("authorized_character_list"))
        {
            foreach (CardInDeck card in deck.TemporaryCharacters)
            {
                // Every card must be in the list, so an empty list rejects any non-empty deck.
                if (!valueList.Contains(card.ID))
                {
                    return false;
                }
            }
        }
        if (name.Equals("forbidden_character_list"))
        {
            foreach (CardInDeck card in deck.TemporaryCharacters)
            {
                if (valueList.Contains(card.ID))
                {
                    return false;
                }
            }
        }
        if (name.Equals("forbidden_clan_list"))
        {
            foreach (CardInDeck card in deck.TemporaryCharacters)
            {
                if (valueList.Contains(card.Clan.ID))
                {
                    return false;
                }
            }
        }
        if (name.Equals("min_leaders"))
        {
            int nbLeaders = 0;
            foreach (CardInDeck card in deck.TemporaryCharacters)
            {
                // A leader is a card whose clan name equals "leader" exactly, case included.
                if (card.Clan.Name.Equals("leader"))
                {
                    nbLeaders++;
                }
            }
            if (nbLeaders < Convert.ToInt32(value))
            {
                return false;
            }
        }
        if (name.Equals("min_evolving_characters"))
        {
            int evolution = 0;
            foreach (CardInDeck card in deck.TemporaryCharacters)
            {
                // A card counts as evolving while its level is below LevelMax; the min and max
                // evolving rules use the same count.
                if (card.Level < card.LevelMax)
                {
                    evolution++;
                }
            }
            if (evolution < Convert.ToInt32(value))
            {
                return false;
            }
        }
        if (name.Equals("max_evolving_characters"))
        {
            int evolution = 0;
            foreach (CardInDeck card in deck.TemporaryCharacters)
            {
                if (card.Level < card.LevelMax)
                {
                    evolution++;
                }
            }
            if (evolution > Convert.ToInt32(value))
            {
                return false;
            }
        }
        if (name.Equals("min_clans"))
        {
            // Counts distinct clan IDs, so three cards of one clan make 1.
            List<int> clanIDList = new List<int>();
            foreach (CardInDeck card in deck.TemporaryCharacters)
            {
                if (!clanIDList.Contains(card.Clan.ID))
                {
                    clanIDList.Add(card.Clan.ID);
                }
            }
            if (clanIDList.Count < Convert.ToInt32(value))
            {
                return false;
            }
        }
        if (name.Equals("force_balanced_clans"))
        {
            // Counts cards per clan, and every count must equal the first one. For example, two
            // cards in each of two clans pass, three and two fail, and an empty deck passes.
            Dictionary<int, int> dico = new Dictionary<int, int>();
            foreach (CardInDeck card in deck.TemporaryCharacters)
            {
                if (!dico.ContainsKey(card.Clan.ID))
                {
                    dico.Add(card.Clan.ID, 1);
                }
                else
                {
                    dico[card.Clan.ID]++;
                }
            }
            if (dico.Count > 0)
            {
                int firstValue = dico.First().Value;
                foreach (KeyValuePair<int, int> entry in dico)
                {
                    if (entry.Value != firstValue)
                    {
                        return false;
                    }
                }
            }
        }
        // Reached when the named rule did not fail; each Criteria checks only its own name.
        return true;
    }

    public void FilterCards(List<CardInCollection> filteredCards)
    {
        if (name.Equals("exclude_elo_forbidden"))
        {
            // Walks backwards so RemoveAt does not shift unvisited items and skip any.
            for (int i = filteredCards.Count - 1; i >= 0; i--)
            {
                if (filteredCards[i].Card.EFCBanned || filteredCards[i].Card.EFCTempBanned)
                {
                    filteredCards.RemoveAt(i);
                }
            }
        }
        if (name.Equals("authorized_character_list"))
        {
            for (int i = filteredCards.Count - 1; i >= 0; i--)
            {
                if (!valueList.Contains(filteredCards[i].Card.ID))
                {
                    filteredCards.RemoveAt(i);
                }
            }
        }
        if (name.Equals("forbidden_character_list"))
        {
            for (int i = filteredCards.Count - 1; i >= 0; i--)
            {
                if (valueList.Contains(filteredCards[i].Card.ID))
                {
                    filteredCards.RemoveAt(i);
                }
            }
        }
        if (name.Equals("forbidden_clan_list"))
        {
            for (int i = filteredCards.Count - 1; i >= 0; i--)
            {
                if (valueList.Contains(filteredCards[i].Card.Clan.ID))
                {
                    filteredCards.RemoveAt(i);
                }
            }
        }
    }

    /// <summary>
    /// Single-card form of FilterCards: true exactly when FilterCards would remove this card under
    /// the same rule.
    /// </summary>
    public bool IsCardExcluded(CardInCollection cIC)
    {
        if (name.Equals("exclude_elo_forbidden"))
        {
            if (cIC.Card.EFCBanned || cIC.Card.EFCTempBanned)
            {
                return true;
            }
        }
        if (name.Equals("authorized_character_list"))
        {
            if (!valueList.Contains(cIC.Card.ID))
            {
                return true;
            }
        }
        if (name.Equals("forbidden_character_list"))
        {
            if (valueList.Contains(cIC.Card.ID))
            {
                return true;
            }
        }
        if (name.Equals("forbidden_clan_list"))
        {
            if (valueList.Contains(cIC.Card.Clan.ID))
            {
                return true;
            }
        }
        return false;
    }
}
