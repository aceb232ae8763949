using System.IO;
using System.Linq;
using ServerStub;
using UnityEngine;
using Xunit;

// Collection and decks (area 3): card and clan data, the collection, the card view, evolve, decks,
// formats, auto-deck and the clans map, from the start against the server stand-in.
public class CollectionTests
{
    static CollectionView Collection => HomeScene.Instance.CollectionView;
    static DeckbuilderUI Decks => Collection.DeckbuilderUI;
    static ServerPlayer Me => Game.Server.State.Players[PlayerMng.Instance.Player.ID];

    static CollectionCardHandlerPrefab[] Cards() => Collection.CardsLayout.GetComponentsInChildren<CollectionCardHandlerPrefab>()
        .Where(c => c.SpawnedCard != null).ToArray();
    static string[] Shown() => Cards().Select(c => c.CardInCollection.Card.Name + " " + c.CardInCollection.Level + c.CardInCollection.State).ToArray();
    static CollectionCardHandlerPrefab Card(string name, int level) => Cards().First(c => c.CardInCollection.Card.Name == name && c.CardInCollection.Level == level);
    static DeckLinePrefab DeckLine(string name) => Decks.DeckSelectionLayout.GetComponentsInChildren<DeckLinePrefab>().FirstOrDefault(l => l.Deck.Name == name);

    static void OpenCollection()
    {
        Game.Start();
        // the card view names the card's Rift faction, from the Rift's data (therift.data, area 6): one faction here
        Game.Server.State.Rift["Factions"] = System.Text.Json.Nodes.JsonNode.Parse("[{\"id\": 1, \"description\": \"Guardians\", \"bonuses\": []}]");
        Game.Server.State.Rift["Skills"] = System.Text.Json.Nodes.JsonNode.Parse("[{\"Skill\": {\"id\": 1, \"value\": 0}, \"next\": []}]");
        Game.Server.State.Rift["resetVallenoPerSkill"] = 50;
        Assert.True(Game.Until(() => Game.Scene == "Login" && LoginScene.Instance != null && LoginScene.Instance.isActiveAndEnabled));
        Game.Call("LoginScene.OnNewPlayer");
        Assert.True(Game.Until(() => Game.Scene == "Home" && PlayerMng.Instance.Player != null && Game.Shows(PlayerMng.Instance.Player.Name)));
        Game.Call("HomeView.OnCollection");
        Assert.True(Game.Until(() => Cards().Length > 0 && Decks.IsEditingDeck()), Game.Screen);
    }

    static void Pick(string option) // an option of the selector popup the filters open
    {
        Assert.True(Game.Until(() => Object.FindObjectsOfType<SelectorItemPrefab>().Any(i => i.GetComponentsInChildren<TMPro.TMP_Text>().Any(t => t.text == option))), Game.Screen);
        Object.FindObjectsOfType<SelectorItemPrefab>().First(i => i.GetComponentsInChildren<TMPro.TMP_Text>().Any(t => t.text == option)).OnClick();
        Game.Run(0.5f);
    }

    [Fact]
    public void CardAndClanDataComeFromTheServerAndSavedFiles()
    {
        Game.StartAsNewPlayer();
        Assert.Equal(Game.Server.State.Characters.Count, CardsDB.Instance.CollectionCards.Count);
        Assert.Equal("Ironclad", ClansMng.Instance.GetClan(2).Name);
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "Clans", "2.json")));
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "Cards", "101.json")));

        // A restart asks only what changed since: a clan renamed without a new timestamp keeps its saved name.
        Game.Server.State.Clans[1]["name"] = "Steelworks";
        Game.Server.State.Clans[0]["name"] = "Ghost Quarter";
        Game.Server.State.Clans[0]["timestampLastUpdate"] = ServerState.Now + 60;
        Game.Server.State.Characters[0]["name"] = "Will-o-Wisp";
        Game.Server.State.Characters[0]["timestampLastUpdate"] = ServerState.Now + 60;
        Game.Run(1.5f);
        Game.Start(keepSession: true);
        Assert.True(Game.Until(() => Game.Scene == "Home" && CardsDB.Instance.CollectionCards != null && CardsDB.Instance.CollectionCards.Count == 9), Game.Screen);
        Assert.True(Game.Until(() => ClansMng.Instance.GetClan(1)?.Name == "Ghost Quarter"));
        Assert.Equal("Ironclad", ClansMng.Instance.GetClan(2).Name);
        Game.Call("HomeView.OnCollection");
        Assert.True(Game.Until(() => Game.Shows("Will-o-Wisp")), Game.Screen);

        Directory.Delete(Path.Combine(Application.persistentDataPath, "Clans"), true); // the next tests' servers start from the seed again
        Directory.Delete(Path.Combine(Application.persistentDataPath, "Cards"), true);
    }

    [Fact]
    public void CollectionShowsOwnedCardsClanByClanAndSearches()
    {
        OpenCollection();
        Assert.Equal("All clans", Collection.ClanNameText.text);
        Assert.Equal(8, Cards().Length);

        Game.Call("CollectionView.OnNextClan");
        Assert.True(Game.Until(() => Collection.ClanNameText.text == "Ghostown"));
        Assert.Equal(new[] { "Hollow Jack 3", "Moira 2", "Wisp 1" }, Shown());
        Game.Call("CollectionView.OnPreviousClan");
        Assert.True(Game.Until(() => Collection.ClanNameText.text == "All clans" && Cards().Length == 8));

        Game.Call("CollectionView.OnClickOnClans");
        Assert.True(Game.Until(() => Game.Shows("2/3")), Game.Screen); // Ironclad: 2 of its 3 characters owned
        Object.FindObjectsOfType<ClanSelectorPrefab>().First(s => s.Clan.Name == "Riverside").OnClick();
        Assert.True(Game.Until(() => Collection.ClanNameText.text == "Riverside"));
        Assert.Equal(new[] { "Captain Rook 3", "Dockhand Lou 1", "Marina 2" }, Shown());

        Collection.FiltersUI.SearchInputField.text = "mari";
        Game.Call("CollectionView.OnSearchByText mari");
        Assert.True(Game.Until(() => Shown().SequenceEqual(new[] { "Marina 2" })), string.Join(",", Shown()));
    }

    [Fact]
    public void FiltersChangeWhichCardsShowAndTheirOrder()
    {
        OpenCollection();
        Game.Call("FiltersUI.OnOwned");
        Pick("All");
        Assert.Contains("Anvil 3", Shown()); // not owned
        Assert.Contains("Anvil 2", Shown());

        Game.Call("FiltersUI.OnOwned");
        Pick("Missing");
        Assert.DoesNotContain("Anvil 2", Shown());
        Assert.Contains("Anvil 3", Shown());

        Game.Call("FiltersUI.OnOwned");
        Pick("Owned");
        Game.Call("FiltersUI.OnSortByArrow");
        Assert.True(Game.Until(() => Shown().First() == "Wisp 1"), string.Join(",", Shown()));
        Game.Call("FiltersUI.OnSortBy");
        Pick("Power");
        Assert.True(Game.Until(() => Shown().Last() == "Dockhand Lou 1" || Shown().Last() == "Wisp 1"), string.Join(",", Shown()));

        Game.Call("FiltersUI.OnCommon");
        Assert.True(Game.Until(() => !Shown().Contains("Wisp 1") && Shown().Contains("Moira 2")), string.Join(",", Shown()));
        Game.Call("FiltersUI.OnPower 6 9");
        Assert.True(Game.Until(() => Cards().All(c => c.CardInCollection.GetEvo().Power >= 6) && Cards().Length > 0), string.Join(",", Shown()));
    }

    [Fact]
    public void CardViewShowsTheCardAndItsOwnedCopies()
    {
        OpenCollection();
        Card("Wisp", 1).SpawnedCard.OnClick();
        Assert.True(Game.Until(() => InfoCardView.Instance.isActiveAndEnabled && Game.Shows("Attack +6")), Game.Screen);
        Assert.True(Game.Shows("Damage +2"), Game.Screen); // Ghostown's bonus
        Game.Call("InfoCardView.OnInfos");
        Assert.True(Game.Until(() => Game.Shows("Ghostown") && Game.Shows("Spirits of the old quarter.")), Game.Screen);
        Game.Call("InfoCardView.OnOwned");
        Assert.True(Game.Until(() => Object.FindObjectsOfType<OwnedCardLinePrefab>().Length == 1), Game.Screen);
    }

    [Fact]
    public void EvolveRaisesTheCardsLevelAndCostsValleno()
    {
        OpenCollection();
        Card("Wisp", 1).SpawnedCard.OnClick();
        Assert.True(Game.Until(() => InfoCardView.Instance.isActiveAndEnabled));
        Game.Call("InfoCardView.OnEvolvePanel 1");
        Game.Call("InfoCardView.OnEvolve");
        Assert.True(Game.Until(() => Game.Shows("Evolving will cost 100 valleno, continue?")), Game.Screen);
        Game.Call("GenericPopupView.OnYes");
        Assert.True(Game.Until(() => Me.Collection.Any(o => o.CharacterId == 101 && o.Level == 2)), Game.Screen);
        Assert.Equal(400, Me.Valleno);
        Assert.True(Game.Until(() => Shown().Contains("Wisp 2") && !Shown().Contains("Wisp 1")), string.Join(",", Shown()));
        Assert.True(Game.Shows("400"), Game.Screen);
    }

    [Fact]
    public void DeckbuilderMakesSavesSelectsAndDeletesDecks()
    {
        OpenCollection();
        Assert.True(Game.Until(() => Game.Shows("Starter deck")), Game.Screen);

        Game.Call("DeckbuilderUI.OnNewDeckClicked");
        Assert.True(Game.Until(() => Game.Shows("New deck*")), Game.Screen);
        Card("Wisp", 1).SpawnedCard.OnLongClick();
        Card("Marina", 2).SpawnedCard.OnLongClick();
        Card("Anvil", 2).SpawnedCard.OnLongClick();
        Assert.True(Game.Until(() => Game.Shows("3</color>/50")), Game.Screen);
        Card("Anvil", 2).SpawnedCard.OnLongClick(); // a card already in the deck comes out
        Assert.True(Game.Until(() => Game.Shows("2</color>/50")), Game.Screen);

        Game.Call("DeckbuilderUI.OnRenameDeck");
        GenericPopupView.Instance.GetComponentInChildren<TMPro.TMP_InputField>().text = "Ghosts";
        Game.Call("GenericPopupView.OnYes");
        Assert.True(Game.Until(() => Game.Shows("Ghosts*")), Game.Screen);
        Game.Call("DeckbuilderUI.OnSaveDeck");
        Assert.True(Game.Until(() => Me.Decks(Game.Server.State).Any(d => d.Name == "Ghosts")), Game.Screen);
        var saved = Me.Decks(Game.Server.State).First(d => d.Name == "Ghosts");
        Assert.Equal(new[] { (101, 1), (302, 2) }, saved.Cards.Select(o => (o.CharacterId, o.Level)));
        Assert.True(Game.Until(() => Game.Shows("Ghosts") && !Game.Shows("Ghosts*")), Game.Screen);

        Card("Moira", 2).SpawnedCard.OnLongClick();
        Assert.True(Game.Until(() => Game.Shows("Ghosts*")));
        Game.Call("DeckbuilderUI.OnRevertChanges");
        Assert.True(Game.Until(() => !Game.Shows("Ghosts*") && Game.Shows("2</color>/50")), Game.Screen);

        Game.Call("DeckbuilderUI.OnDeckCardsBack");
        Assert.True(Game.Until(() => DeckLine("Ghosts") != null && Game.Shows("2<size=28>/10 decks </size>")), Game.Screen);
        DeckLine("Ghosts").OnClick();
        Assert.True(Game.Until(() => Me.CurrentDeckId == saved.Id && DeckLine("Ghosts").Deck.IsCurrent));

        DeckLine("Starter deck").OnEdit();
        Game.Call("DeckbuilderUI.OnDeleteDeck");
        Assert.True(Game.Until(() => Me.Decks(Game.Server.State).Count == 1 && Game.Shows("1<size=28>/10 decks </size>")), Game.Screen);
        Assert.Null(DeckLine("Starter deck"));
    }
}
