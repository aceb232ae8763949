/*
 * A player's deck, holding a saved card list and name plus a working copy that edits change.
 * characters and name hold the last saved state; temporaryCharacters and temporaryName hold the
 * edits. CopyCards rebuilds the working copy from the saved side on load, on RevertChanges and
 * when Cards is set. IsEdited compares the two sides, and GetTemporaryCardsToSend turns the
 * working list into request data. HasBeenSaved copies the working side back once an id is known.
 * Stars, Power and Damages total the working cards.
 */
using System.Collections.Generic;
using System;
using System.Linq;

public class Deck : ServerObject
{
    //GENERATED DATA
    protected long id;
    protected string name;
    protected bool isCurrent;
    protected List<CardInDeck> characters;
    //PERSONAL DATA
    protected List<CardInDeck> temporaryCharacters;
    private string temporaryName;

    #region Properties
    public long ID
    {
        get { return id; }
    }
    public string Name
    {
        get { return name; }
        set { name = value;  }
    }
    public int NbCards
    {
        get {
            if(temporaryCharacters == null)
            {
                return 0;
            }
            return temporaryCharacters.Count;
        }
    }
    public int Stars
    {
        get {
            if (temporaryCharacters == null)
            {
                return 0;
            }
            int nbStars = 0;
            foreach (CardInDeck cID in temporaryCharacters)
            {
                nbStars += cID.Level;
            }
            return nbStars;
        }
    }
    public int Power
    {
        get
        {
            if (temporaryCharacters == null)
            {
                return 0;
            }
            int nbPower = 0;
            foreach (CardInDeck cID in temporaryCharacters)
            {
                // Power and Damages come from each card's GetEvo() result, not from the card
                // itself.
                nbPower += cID.GetEvo().Power;
            }
            return nbPower;
        }
    }
    public int Damages
    {
        get
        {
            if (temporaryCharacters == null)
            {
                return 0;
            }
            int nbDamages = 0;
            foreach (CardInDeck cID in temporaryCharacters)
            {
                nbDamages += cID.GetEvo().Damages;
            }
            return nbDamages;
        }
    }
    public bool IsCurrent
    {
        get { return isCurrent; }
        set { isCurrent = value; }
    }
    public List<CardInDeck> Cards
    {
        get { return characters; }
        set
        {
            characters = value;
            // Setting Cards discards pending edits by rebuilding the working copy; the value must
            // not be null, because CopyCards iterates it.
            temporaryCharacters = CopyCards(characters);
        }
    }
    public List<CardInDeck> TemporaryCharacters
    {
        get { return temporaryCharacters; }
        set { temporaryCharacters = value; }
    }
    public string TemporaryName
    {
        get { return temporaryName; }
        set { temporaryName = value; }
    }
    #endregion
    //GENERATED CONSTRUCTOR
    public Deck(Data data)
    {
        SetData(data);
        // temporaryName starts as the saved name after the server data is applied.
        temporaryName = name;
    }

    protected override void SetSpecificData(string key, object value)
    {
        if (key.Equals("Characters"))
        {
            characters = new List<CardInDeck>();
            List<object> listCharacters = value as List<object>;
            foreach (object cardInDeck in listCharacters)
            {
                characters.Add(new CardInDeck(new Data(cardInDeck)));
            }
            // The working copy is rebuilt whenever Characters arrives, so a server update drops
            // unsaved edits.
            temporaryCharacters = CopyCards(characters);
        }
    }
    public Deck()
    {
        // id 0 marks a deck that has never been saved; RevertChanges and IsEdited rely on it.
        id = 0;
        name = "";
        temporaryName = "New deck";
        characters = new List<CardInDeck>();
        temporaryCharacters = new List<CardInDeck>();
    }
    public void RevertChanges()
    {
        if(id == 0)
        {
            temporaryName = "New deck";
        }
        else
        {
            temporaryName = name;
        }
        temporaryCharacters = CopyCards(characters);
    }

    /// <summary>Whether the deck differs from its saved version (never saved, renamed or other cards).</summary>
    public bool IsEdited()
    {
        // Each card becomes an ID/Level/State key, and the keys are sorted and joined, so card
        // order does not matter. For example, [3/1/a, 5/2/b] equals [5/2/b, 3/1/a], while a level
        // change makes them differ. A null list maps to an empty key.
        Func<List<CardInDeck>, string> cardsKey = l => l == null ? "" : string.Join(",", l.Select(c => c.ID + "/" + c.Level + "/" + c.State).OrderBy(k => k));
        return id == 0 || temporaryName != name || cardsKey(characters) != cardsKey(temporaryCharacters);
    }

    public List<Dictionary<string, object>> GetTemporaryCardsToSend()
    {
        List<Dictionary<string, object>> cards = new List<Dictionary<string, object>>();
        foreach(CardInDeck cID in temporaryCharacters)
        {
            cards.Add(new Dictionary<string, object>
            {
                {"id", cID.ID },
                {"level", cID.Level },
                {"state", cID.State }
            });
        }
        return cards;
    }

    public void HasBeenSaved(long i, string n)
    {
        id = i;
        name = n;
        temporaryName = n;
        // The saved list becomes a copy, so later edits to the working list leave it unchanged.
        characters = CopyCards(temporaryCharacters);
    }

    public bool AlreadyHasMax(int cID, int l, string state, int owned)
    {
        int nbInDeck = 0;
        foreach(CardInDeck cInD in temporaryCharacters)
        {
            if(cInD.ID == cID && cInD.Level == l && cInD.State.Equals(state))
            {
                nbInDeck++;
            }
        }
        // True when the working list already holds as many copies with the same ID, level and
        // state as owned; with owned 0 it is always true.
        return nbInDeck >= owned;
    }

    private List<CardInDeck> CopyCards(List<CardInDeck> cds)
    {
        List<CardInDeck> cardsTmp = new List<CardInDeck>();
        // Each copy is a new CardInDeck built from only the id, level and state keys.
        foreach (CardInDeck theCard in cds)
        {
            Dictionary<string, object> dTmp = new Dictionary<string, object>();
            dTmp.Add("id", theCard.ID);
            dTmp.Add("level", theCard.Level);
            dTmp.Add("state", theCard.State);
            Data d = new Data(dTmp);
           cardsTmp.Add(
               new CardInDeck(d)
           );
        }

        return cardsTmp;
    }
}
