/*
 * xUnit tests that drive the game's collection, card view, evolve, deckbuilder, formats, auto-deck
 * and clans map through its UI, each one from a fresh start against the in-process server that
 * Game runs. Most tests call OpenCollection, which starts as a new player with one Rift faction,
 * opens the collection, and waits until cards are listed and a deck is being edited. The helpers
 * then find card handlers by name, level and state, or deck rows by name. Each check looks either
 * at text on the active screen or at the server's own state for the player, which the client can
 * only reach through its calls.
 */
using System.IO;
using System.Linq;
using ServerStub;
using UnityEngine;
using Xunit;

// Collection and decks (area 3): card and clan data, the collection, the card view, evolve, decks,
// formats, auto-deck and the clans map, from the start against the server stand-in.
public class CollectionTests
{
    /// <summary>
    /// Read each time it is used, so after a restart it points at the new Home scene's collection
    /// view and not at the previous one.
    /// </summary>
    static CollectionView Collection => HomeScene.Instance.CollectionView;
    static DeckbuilderUI Decks => Collection.DeckbuilderUI;
    /// <summary>
    /// Indexes the server's players by the client's own player ID, so checks read what the server
    /// actually stored and not the client's copy.
    /// </summary>
    static ServerPlayer Me => Game.Server.State.Players[PlayerMng.Instance.Player.ID];

    /// <summary>
    /// Only handlers with a spawned card count, so layout children that hold no card are never
    /// listed or matched.
    /// </summary>
    static CollectionCardHandlerPrefab[] Cards() => Collection.CardsLayout.GetComponentsInChildren<CollectionCardHandlerPrefab>()
        .Where(c => c.SpawnedCard != null).ToArray();
    /// <summary>
    /// Each entry is the name, a space, then level and state run together, so a level-5 card in
    /// state "i" reads "Hollow Jack 5i" and a plain level-1 card reads "Wisp 1".
    /// </summary>
    static string[] Shown() => Cards().Select(c => c.CardInCollection.Card.Name + " " + c.CardInCollection.Level + c.CardInCollection.State).ToArray();
    /// <summary>
    /// Uses First, so a card that is not on screen throws instead of returning null; the state
    /// defaults to the empty string of a plain copy.
    /// </summary>
    static CollectionCardHandlerPrefab Card(string name, int level, string state = "") => Cards().First(c => c.CardInCollection.Card.Name == name && c.CardInCollection.Level == level && c.CardInCollection.State == state);
    /// <summary>
    /// Returns null when no deck row has that name, which lets tests check that a deck is gone or
    /// wait until its row appears.
    /// </summary>
    static DeckLinePrefab DeckLine(string name) => Decks.DeckSelectionLayout.GetComponentsInChildren<DeckLinePrefab>().FirstOrDefault(l => l.Deck.Name == name);

    static void OpenCollection()
    {
        // Starts with the Rift data below, because the card view needs a faction for the card.
        StartAsNewPlayer();
        Game.Call("HomeView.OnCollection");
        // Waits for the starter deck to be open in the deckbuilder as well as for cards, so later
        // steps that add to "the edited deck" act on it.
        Assert.True(Game.Until(() => Cards().Length > 0 && Decks.IsEditingDeck()), Game.Screen);
    }

    /// <summary>
    /// The action runs after the new server starts and before login, so the client reads this Rift
    /// data on its first request.
    /// </summary>
    static void StartAsNewPlayer() => Game.StartAsNewPlayer(() =>
    {
        // the card view names the card's Rift faction, from the Rift's data (therift.data, area 6): one faction here
        Game.Server.State.Rift["Factions"] = System.Text.Json.Nodes.JsonNode.Parse("[{\"id\": 1, \"description\": \"Guardians\", \"bonuses\": []}]");
        Game.Server.State.Rift["Skills"] = System.Text.Json.Nodes.JsonNode.Parse("[{\"Skill\": {\"id\": 1, \"value\": 0}, \"next\": []}]");
        Game.Server.State.Rift["resetVallenoPerSkill"] = 50;
    });

    static void Pick(string option) // an option of the selector popup the filters open
    {
        // Waits for the popup to list the option, matching the whole text of one of its labels,
        // then clicks the first such item found.
        Assert.True(Game.Until(() => Object.FindObjectsOfType<SelectorItemPrefab>().Any(i => i.GetComponentsInChildren<TMPro.TMP_Text>().Any(t => t.text == option))), Game.Screen);
        Object.FindObjectsOfType<SelectorItemPrefab>().First(i => i.GetComponentsInChildren<TMPro.TMP_Text>().Any(t => t.text == option)).OnClick();
        // Gives the grid half a second to refresh after the choice.
        Game.Run(0.5f);
    }

    [Fact]
    public void CardAndClanDataComeFromTheServerAndSavedFiles()
    {
        // Starts without the Rift data, since only data loading is checked here.
        Game.StartAsNewPlayer();
        // Every character the server knows is loaded as a collection card, owned or not.
        Assert.Equal(Game.Server.State.Characters.Count, CardsDB.Instance.CollectionCards.Count);
        Assert.Equal("Ironclad", ClansMng.Instance.GetClan(2).Name);
        // The clan and card data are cached on disk, one JSON file per id, under
        // persistentDataPath.
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "Clans", "2.json")));
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "Cards", "101.json")));

        // A restart asks only what changed since: a clan renamed without a new timestamp keeps its saved name.
        Game.Server.State.Clans[1]["name"] = "Steelworks";
        Game.Server.State.Clans[0]["name"] = "Ghost Quarter";
        // Clans[0] is clan id 1; a timestamp 60 seconds ahead makes it newer than the saved copy.
        Game.Server.State.Clans[0]["timestampLastUpdate"] = ServerState.Now + 60;
        Game.Server.State.Characters[0]["name"] = "Will-o-Wisp";
        Game.Server.State.Characters[0]["timestampLastUpdate"] = ServerState.Now + 60;
        Game.Run(1.5f);
        // keepSession keeps both the same server and the saved session, so the restart reads the
        // disk cache and only asks for newer entries.
        Game.Start(keepSession: true);
        // 10 is the seed's character count, reached from the cache plus the one changed character.
        Assert.True(Game.Until(() => Game.Scene == "Home" && CardsDB.Instance.CollectionCards != null && CardsDB.Instance.CollectionCards.Count == 10), Game.Screen);
        Assert.True(Game.Until(() => ClansMng.Instance.GetClan(1)?.Name == "Ghost Quarter"));
        Assert.Equal("Ironclad", ClansMng.Instance.GetClan(2).Name);
        Game.Call("HomeView.OnCollection");
        // Characters[0] is the Wisp, so its new name in the collection shows the changed card came
        // through.
        Assert.True(Game.Until(() => Game.Shows("Will-o-Wisp")), Game.Screen);

        Game.Server.State.Clans[2]["name"] = "Harbour";
        Game.Server.State.Clans[2]["timestampLastUpdate"] = ServerState.Now + 120;
        // The push travels over the player's socket, so it must be open before the server can send
        // anything.
        Assert.True(Game.Until(() => Game.Server.IsSocketValid(PlayerMng.Instance.Player.ID)));
        Game.Server.PushToPlayer(PlayerMng.Instance.Player.ID, "36:"); // clans changed
        // Clans[2] is clan id 3; the push alone makes the client fetch clans again without a
        // restart.
        Assert.True(Game.Until(() => ClansMng.Instance.GetClan(3).Name == "Harbour"));

        // persistentDataPath is set once for the whole test run, so without this the next test
        // would load this test's renamed clans from the cache.
        Directory.Delete(Path.Combine(Application.persistentDataPath, "Clans"), true); // the next tests' servers start from the seed again
        Directory.Delete(Path.Combine(Application.persistentDataPath, "Cards"), true);
    }

    [Fact]
    public void CollectionShowsOwnedCardsClanByClanAndSearches()
    {
        OpenCollection();
        Assert.Equal("All clans", Collection.ClanNameText.text);
        // The default view lists only owned cards: the 8 characters of the starter deck.
        Assert.Equal(8, Cards().Length);

        Game.Call("CollectionView.OnNextClan");
        Assert.True(Game.Until(() => Collection.ClanNameText.text == "Ghostown"));
        // The names come out in alphabetical order here, and again for Riverside below.
        Assert.Equal(new[] { "Hollow Jack 3", "Moira 2", "Wisp 1" }, Shown());
        Game.Call("CollectionView.OnPreviousClan");
        Assert.True(Game.Until(() => Collection.ClanNameText.text == "All clans" && Cards().Length == 8));

        Game.Call("CollectionView.OnClickOnClans");
        // The clan picker shows owned and total characters for each clan.
        Assert.True(Game.Until(() => Game.Shows("2/3")), Game.Screen); // Ironclad: 2 of its 3 characters owned
        Object.FindObjectsOfType<ClanSelectorPrefab>().First(s => s.Clan.Name == "Riverside").OnClick();
        Assert.True(Game.Until(() => Collection.ClanNameText.text == "Riverside"));
        Assert.Equal(new[] { "Captain Rook 3", "Dockhand Lou 1", "Marina 2" }, Shown());
        Game.Call("CollectionView.OnNextClan"); // the arrows go on from the picked clan: after Riverside, the first again
        Assert.True(Game.Until(() => Collection.ClanNameText.text == "All clans"), Collection.ClanNameText.text);
        Game.Call("CollectionView.OnPreviousClan");
        Assert.True(Game.Until(() => Collection.ClanNameText.text == "Riverside" && Cards().Length == 3));

        Collection.FiltersUI.SearchInputField.text = "mari";
        // Setting the field alone does not filter; the search call with the same text does, and it
        // matches part of the name regardless of case.
        Game.Call("CollectionView.OnSearchByText mari");
        Assert.True(Game.Until(() => Shown().SequenceEqual(new[] { "Marina 2" })), string.Join(",", Shown()));
    }

    [Fact]
    public void FiltersChangeWhichCardsShowAndTheirOrder()
    {
        OpenCollection();
        Game.Call("FiltersUI.OnOwned");
        Pick("All");
        // With "All", copies the player does not own also show, at levels other than the owned
        // one.
        Assert.Contains("Anvil 3", Shown()); // not owned
        Assert.Contains("Anvil 2", Shown());

        Game.Call("FiltersUI.OnOwned");
        Pick("Missing");
        // "Missing" hides owned copies such as Anvil 2 but keeps the Anvil 3 the player lacks.
        Assert.DoesNotContain("Anvil 2", Shown());
        Assert.Contains("Anvil 3", Shown());

        Game.Call("FiltersUI.OnOwned");
        Pick("Owned");
        Game.Call("FiltersUI.OnSortByArrow");
        // In name order Wisp 1 ends the owned list, so reversing the order puts it first.
        Assert.True(Game.Until(() => Shown().First() == "Wisp 1"), string.Join(",", Shown()));
        Game.Call("FiltersUI.OnSortBy");
        Pick("Power");
        // Either level-1 card may end the list, because the test accepts both for the lowest
        // power.
        Assert.True(Game.Until(() => Shown().Last() == "Dockhand Lou 1" || Shown().Last() == "Wisp 1"), string.Join(",", Shown()));

        Game.Call("FiltersUI.OnCommon");
        Assert.True(Game.Until(() => !Shown().Contains("Wisp 1") && Shown().Contains("Moira 2")), string.Join(",", Shown()));
        Game.Call("FiltersUI.OnPower 6 9");
        // Only the lower bound of 6 is checked, together with at least one card remaining, so the
        // filter cannot pass by emptying the grid.
        Assert.True(Game.Until(() => Cards().All(c => c.CardInCollection.GetEvo().Power >= 6) && Cards().Length > 0), string.Join(",", Shown()));
    }

    [Fact]
    public void CardViewShowsTheCardAndItsOwnedCopies()
    {
        OpenCollection();
        Card("Wisp", 1).SpawnedCard.OnClick();
        // A plain click opens the card view; its ability text is checked first.
        Assert.True(Game.Until(() => InfoCardView.Instance.isActiveAndEnabled && Game.Shows("Attack +6")), Game.Screen);
        Assert.True(Game.Shows("Damage +2"), Game.Screen); // Ghostown's bonus
        Game.Call("InfoCardView.OnInfos");
        Assert.True(Game.Until(() => Game.Shows("Ghostown") && Game.Shows("Spirits of the old quarter.")), Game.Screen);
        Game.Call("InfoCardView.OnOwned");
        // The player owns one copy of the Wisp, so one line is listed.
        Assert.True(Game.Until(() => Object.FindObjectsOfType<OwnedCardLinePrefab>().Length == 1), Game.Screen);
    }

    /// <summary>The level-1 Wisp's info, its evolve panel, evolve, then yes to the cost.</summary>
    static void EvolveWispAgreeingToTheCost()
    {
        // The card view must be open before the evolve panel call, which names the level to evolve
        // from.
        Card("Wisp", 1).SpawnedCard.OnClick();
        Assert.True(Game.Until(() => InfoCardView.Instance.isActiveAndEnabled));
        Game.Call("InfoCardView.OnEvolvePanel 1");
        Game.Call("InfoCardView.OnEvolve");
        Assert.True(Game.Until(() => Game.Shows("Evolving will cost 100 valleno, continue?")), Game.Screen);
        Game.Call("GenericPopupView.OnYes");
    }

    [Fact]
    public void EvolveRaisesTheCardsLevelAndCostsValleno()
    {
        OpenCollection();
        // The expected balance is worked out before the evolve, taking off the 100 valleno the
        // popup asks for.
        long valleno = Me.Valleno - 100;
        EvolveWispAgreeingToTheCost();
        Assert.True(Game.Until(() => Me.Collection.Any(o => o.CharacterId == 101 && o.Level == 2)), Game.Screen);
        Assert.Equal(valleno, Me.Valleno);
        // The server also raises the copy held in the starter deck, not only the one in the
        // collection.
        Assert.Contains(Me.Decks(Game.Server.State)[0].Cards, o => o.CharacterId == 101 && o.Level == 2); // the starter deck's copy too
        Assert.True(Game.Until(() => Shown().Contains("Wisp 2") && !Shown().Contains("Wisp 1")), string.Join(",", Shown()));
        // The new balance shows on screen, so the client has updated its own copy.
        Assert.True(Game.Shows(valleno.ToString()), Game.Screen);
    }

    [Fact]
    public void DeckbuilderMakesSavesSelectsAndDeletesDecks()
    {
        OpenCollection();
        Assert.True(Game.Until(() => Game.Shows("Starter deck")), Game.Screen);

        Game.Call("DeckbuilderUI.OnNewDeckClicked");
        // The asterisk marks unsaved changes on the deck name.
        Assert.True(Game.Until(() => Game.Shows("New deck*")), Game.Screen);
        // A long click adds a collection card to the edited deck, and removes it if it is already
        // there.
        Card("Wisp", 1).SpawnedCard.OnLongClick();
        Card("Marina", 2).SpawnedCard.OnLongClick();
        Card("Anvil", 2).SpawnedCard.OnLongClick();
        // The count shows in rich text against a maximum of 50: 3 after three adds, 2 after the
        // Anvil is taken out.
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
        // The saved deck keeps the order the cards went in: Wisp (101) at level 1, then Marina
        // (302) at level 2.
        Assert.Equal(new[] { (101, 1), (302, 2) }, saved.Cards.Select(o => (o.CharacterId, o.Level)));
        Assert.True(Game.Until(() => Game.Shows("Ghosts") && !Game.Shows("Ghosts*")), Game.Screen);

        var wisp = Object.FindObjectsOfType<CardLineInDeckPrefab>().First(l => l.Card.Name == "Wisp");
        // Both info views share InfoCardView, so closing the collection card's info must not
        // overwrite the deck line's card.
        wisp.OnLongTouch(); // the deck card's info, closed, then a collection card's: closing that one leaves the deck card as it was
        Assert.True(Game.Until(() => InfoCardView.Instance.isActiveAndEnabled));
        Game.Call("InfoCardView.Hide");
        Assert.True(Game.Until(() => !InfoCardView.Instance.isActiveAndEnabled));
        Card("Moira", 2).SpawnedCard.OnClick();
        Assert.True(Game.Until(() => InfoCardView.Instance.isActiveAndEnabled));
        Game.Call("InfoCardView.Hide");
        Assert.True(Game.Until(() => !InfoCardView.Instance.isActiveAndEnabled));
        Assert.Equal(("Wisp", 1), (wisp.Card.Name, wisp.Card.Level));

        Card("Moira", 2).SpawnedCard.OnLongClick();
        Assert.True(Game.Until(() => Game.Shows("Ghosts*")));
        Game.Call("DeckbuilderUI.OnRevertChanges");
        // Reverting goes back to the saved two cards and clears the unsaved mark.
        Assert.True(Game.Until(() => !Game.Shows("Ghosts*") && Game.Shows("2</color>/50")), Game.Screen);

        Game.Call("DeckbuilderUI.OnDeckCardsBack");
        // The deck list shows the number of decks against the maximum of ten.
        Assert.True(Game.Until(() => DeckLine("Ghosts") != null && Game.Shows("2<size=28>/10 decks </size>")), Game.Screen);
        DeckLine("Ghosts").OnClick();
        // Clicking a saved deck's row makes it the server's current deck.
        Assert.True(Game.Until(() => Me.CurrentDeckId == saved.Id && DeckLine("Ghosts").Deck.IsCurrent));

        // Editing the Starter deck first makes it the deck that the delete call removes.
        DeckLine("Starter deck").OnEdit();
        Game.Call("DeckbuilderUI.OnDeleteDeck");
        Assert.True(Game.Until(() => Me.Decks(Game.Server.State).Count == 1 && Game.Shows("1<size=28>/10 decks </size>")), Game.Screen);
        Assert.Null(DeckLine("Starter deck"));

        Game.Call("DeckbuilderUI.OnNewDeckClicked"); // a deck saved with no cards: its row shows its name
        Assert.True(Game.Until(() => Game.Shows("New deck*")), Game.Screen);
        Game.Call("DeckbuilderUI.OnRenameDeck");
        GenericPopupView.Instance.GetComponentInChildren<TMPro.TMP_InputField>().text = "Empty";
        Game.Call("GenericPopupView.OnYes");
        Game.Call("DeckbuilderUI.OnSaveDeck");
        Assert.True(Game.Until(() => Me.Decks(Game.Server.State).Any(d => d.Name == "Empty")), Game.Screen);
        Game.Call("DeckbuilderUI.OnDeckCardsBack");
        // The row's own texts are searched because the screen would also show the name elsewhere.
        Assert.True(Game.Until(() => DeckLine("Empty")?.GetComponentsInChildren<TMPro.TMP_Text>().Any(t => t.text == "Empty") == true), Game.Screen);
    }

    /// <summary>
    /// Returns null when no text matches exactly, which the waits below rely on before reading the
    /// colour.
    /// </summary>
    static TMPro.TMP_Text Text(string text) => Object.FindObjectsOfType<TMPro.TMP_Text>().FirstOrDefault(t => t.text == text);

    [Fact]
    public void FormatsCycleAndShowBrokenRulesInRed()
    {
        OpenCollection();
        Game.Call("CollectionView.OnClickOnFormat");
        // The formats start at the entry with no rules.
        Assert.True(Game.Until(() => Game.Shows("No rules")), Game.Screen); // "None" first
        Game.Call("FormatsUI.OnNextFormat");
        Assert.True(Game.Until(() => Text("At least 8 characters") != null), Game.Screen);
        // A rule the edited deck keeps is shown in white; one it breaks is shown in red.
        Assert.Equal(Color.white, Text("At least 8 characters").color); // the starter deck: 8 different characters
        Game.Call("FormatsUI.OnNextFormat");
        Assert.True(Game.Until(() => Text("Hollow Jack and Foreman Kruger are banned") != null), Game.Screen);
        // The starter deck holds Hollow Jack, so the banlist rule turns red while the
        // no-duplicates rule stays white.
        Assert.Equal(Color.red, Text("Hollow Jack and Foreman Kruger are banned").color);
        Assert.Equal(Color.white, Text("No character twice").color);
        Game.Call("FormatsUI.OnPinFormat");
        // Pinning puts the format's name under the collection, red because the deck breaks one of
        // its rules.
        Assert.True(Game.Until(() => Collection.PinnedFormatNameText.text == "8+ cards without duplicates, with a banlist" && Collection.PinnedFormatNameText.color == Color.red));
        Assert.True(Game.Until(() => !Shown().Contains("Hollow Jack 3") && Shown().Contains("Wisp 1")), string.Join(",", Shown())); // banned cards leave the grid

        // Opens the info popup directly with the format the deck is checked against.
        PopupsMng.Instance.ShowFormatInfos(Collection.FormatsUI.CurrentDeckFormat);
        var info = Object.FindObjectOfType<FormatInfosPopupView>();
        // The popup lists the format's name, then its rules in order; empty labels are dropped
        // before comparing.
        Assert.Equal(new[] { "8+ cards without duplicates, with a banlist", "At least 8 characters", "No character twice", "Hollow Jack and Foreman Kruger are banned" },
            info.GetComponentsInChildren<TMPro.TMP_Text>().Select(t => t.text).Where(t => t != ""));
    }

    [Fact]
    public void AutoDeckFillsTheEditedDeckWithTheChosenClans()
    {
        OpenCollection();
        // Registered only when missing, so a handler the server already has is not replaced.
        if (!Game.Server.Calls.ContainsKey("rooms.list")) // the rooms are area 4's: one room here
            Game.Server.Calls["rooms.list"] = c => new System.Text.Json.Nodes.JsonObject { ["rooms"] = System.Text.Json.Nodes.JsonNode.Parse(
                "[{\"id\": 1, \"name\": \"Free Fight\", \"id_battle_rule\": 1, \"id_deck_format\": 1, \"min_level\": 1, \"available\": true, \"pictureURL\": \"\", \"description\": \"\", \"deckFormat\": {\"id\": 1, \"name\": \"Free\"}}]") };
        Game.Call("CollectionView.OnAutoDeck");
        Assert.True(Game.Until(() => Game.Shows("Select a room")), Game.Screen);
        Game.Call("AutoDeckPopupView.OnRoomSelected 1");
        // One selector for each of the three clans.
        Assert.True(Game.Until(() => Object.FindObjectsOfType<ClanSelectorWithInfosPrefab>().Length == 3), Game.Screen);
        // Clicking each clan except Ironclad leaves Ghostown and Riverside chosen.
        foreach (var s in Object.FindObjectsOfType<ClanSelectorWithInfosPrefab>().Where(s => s.Clan.Name != "Ironclad")) s.OnClick();
        Game.Call("AutoDeckPopupView.OnGenerate");
        // The chosen clans show joined by a comma, in either order.
        Assert.True(Game.Until(() => Game.Shows("Ghostown, Riverside") || Game.Shows("Riverside, Ghostown")), Game.Screen);
        // 6 cards are generated: the 3 owned Ghostown cards plus the 3 owned Riverside cards.
        Assert.Equal(6, Object.FindObjectsOfType<CardUIPrefab>().Count(c => c.isActiveAndEnabled));
        Game.Call("AutoDeckPopupView.OnSaveDeck");
        // Saving from the popup only fills the deck being edited, the starter deck at index 0, and
        // marks it changed; the server is not updated until the deckbuilder saves.
        Assert.True(Game.Until(() => Decks.GetEditingDeck().IsEdited() && Game.Shows("6</color>/50")), Game.Screen);
        Game.Call("DeckbuilderUI.OnSaveDeck");
        Assert.True(Game.Until(() => Me.Decks(Game.Server.State)[0].Cards.Count == 6));
        // The check counts on character ids being grouped by hundreds per clan, as with 101 for
        // the Wisp and 302 for Marina, so 2xx would be Ironclad's.
        Assert.DoesNotContain(Me.Decks(Game.Server.State)[0].Cards, o => o.CharacterId / 100 == 2);
    }

    [Fact]
    public void ClansMapOpensEachClansPopup()
    {
        StartAsNewPlayer();
        Game.Call("HomeView.OnProfile");
        // The call is retried until the profile view accepts it and returns "ok".
        Assert.True(Game.Until(() => Game.Call("ProfileView.OnClintCityMap") == "ok"), Game.Screen);
        Assert.True(Game.Until(() => ClintCityMapView.Instance.isActiveAndEnabled && Game.Shows("All")));
        Game.Call("ClintCityMapView.OnNextClanPin"); // "None", then the clans by name
        Game.Call("ClintCityMapView.OnNextClanPin");
        Assert.True(Game.Until(() => Game.Shows("Ghostown")), Game.Screen);
        Game.Call("ClintCityMapView.OnClanMapPinClick 2");
        Assert.True(Game.Until(() => ClanPopupView.Instance.isActiveAndEnabled && Game.Shows("Factory workers with heavy fists.")), Game.Screen);
        // Ironclad has 2 of its 3 characters owned, and 2/3 shows as 66%.
        Assert.True(Game.Shows("66% completed") && Game.Shows("Attack +8") && Game.Shows("Game difficulty : Medium"), Game.Screen);
        Game.Call("ClanPopupView.OnNextClan");
        // The next clan is Riverside, with all 3 of its characters owned, so it shows 100%.
        Assert.True(Game.Until(() => Game.Shows("Dock gangs of the harbour.") && Game.Shows("100% completed")), Game.Screen);
        Game.Call("ClanPopupView.OnPreviousClan");
        Game.Call("ClanPopupView.OnPreviousClan");
        Assert.True(Game.Until(() => Game.Shows("Spirits of the old quarter.")), Game.Screen);
    }

    [Fact]
    public void CardsShowNameStatsStarsAndAbility()
    {
        OpenCollection();
        var wisp = Card("Wisp", 1).SpawnedCard;
        var texts = wisp.GetComponentsInChildren<TMPro.TMP_Text>().Select(t => t.text).ToList();
        Assert.Contains("Wisp", texts);
        // Checked as loose strings among all the card's texts, so only their presence is proven,
        // not which field holds them.
        Assert.Contains("3", texts); // power at level 1
        Assert.Contains("2", texts); // damage
        Assert.Contains("Attack +6", texts);
        // The bonus text depends on the time of day, so it is read from ClansMng rather than
        // written out.
        Assert.Contains(ClansMng.Instance.GetClan(1).GetCurrentBonus().Description, texts); // Ghostown's bonus (by day or night)

        var line = Object.FindObjectsOfType<CardLineInDeckPrefab>().First(l => l.Card.Name == "Hollow Jack");
        Assert.Contains("3", line.GetComponentsInChildren<TMPro.TMP_Text>().Select(t => t.text)); // level 3 in the starter deck
    }

    [Fact]
    public void DeckMistakesShowAWaitPopup()
    {
        OpenCollection();
        // Only the server's value changes; the client sees it after LoadPlayer fetches the player
        // again.
        Me.Extra["maxDecks"] = 2;
        PlayerMng.Instance.LoadPlayer(PlayerMng.Instance.gameObject); // the player's data as the server now has it
        Assert.True(Game.Until(() => PlayerMng.Instance.Player.MaxDecks == 2));
        Game.Call("DeckbuilderUI.OnNewDeckClicked");
        Assert.True(Game.Until(() => Game.Shows("New deck*")), Game.Screen);
        Game.Call("DeckbuilderUI.OnDeckCardsBack");
        // An unsaved deck's name is still empty although its row is labelled "New deck*".
        Assert.True(Game.Until(() => DeckLine("") != null), Game.Screen);
        DeckLine("").OnClick(); // an unsaved deck can't be the current one
        Assert.True(Game.Until(() => Game.Shows("Save this deck before you can select it as your current deck")), Game.Screen);
        Game.Run(1);
        // The refusal happens on the client: after a second, no call to set the current deck has
        // reached the server.
        Assert.DoesNotContain("collections.setCurrentDeckID", Game.Server.Log);
        Assert.True(DeckLine("Starter deck").Deck.IsCurrent);
        Game.Call("GenericPopupView.OnBack");

        Game.Call("DeckbuilderUI.OnNewDeckClicked"); // a third deck
        // The starter deck and the unsaved new deck already make 2, so a third is refused, and the
        // server still holds only the starter deck.
        Assert.True(Game.Until(() => Game.Shows("You already have 2 or more decks")), Game.Screen);
        Assert.Single(Me.Decks(Game.Server.State));
    }

    [Fact]
    public void ImmortalCopiesDevolveForFree()
    {
        StartAsNewPlayer();
        // Added on the server before the collection opens, so the client loads this level-5 copy
        // in state "i".
        Me.Collection.Add(new OwnedCard { Id = 1, CharacterId = 103, Level = 5, State = "i" });
        long valleno = Me.Valleno;
        Game.Call("HomeView.OnCollection");
        Assert.True(Game.Until(() => Shown().Contains("Hollow Jack 5i")), string.Join(",", Shown()));
        Card("Hollow Jack", 5, "i").SpawnedCard.OnClick();
        Assert.True(Game.Until(() => InfoCardView.Instance.isActiveAndEnabled));
        // The panel call names both level and state, so it picks the immortal copy and not a plain
        // one.
        Game.Call("InfoCardView.OnEvolvePanel 5 i");
        Game.Call("InfoCardView.OnSwapEvolve");
        Game.Call("InfoCardView.OnDevolve");
        Assert.True(Game.Until(() => Me.Collection.Single(o => o.State == "i").Level == 4), Game.Screen);
        // Devolving leaves the balance as it was.
        Assert.Equal(valleno, Me.Valleno);
        Assert.True(Game.Until(() => Shown().Contains("Hollow Jack 4i") && !Shown().Contains("Hollow Jack 5i")), string.Join(",", Shown()));

        Me.Collection.Add(new OwnedCard { Id = 2, CharacterId = 103, Level = 4 }); // a normal copy: refused
        // The empty state after the level picks the normal copy just added.
        Game.Call("InfoCardView.OnEvolvePanel 4 ");
        Game.Call("InfoCardView.OnDevolve");
        Assert.True(Game.Until(() => Game.Shows("This character can't be devolved")), Game.Screen);
        // The refused copy keeps its level 4 on the server.
        Assert.Contains(Me.Collection, o => o.Id == 2 && o.Level == 4);
    }

    [Fact]
    public void EvolvingWithoutEnoughVallenoChangesNothing()
    {
        OpenCollection();
        // 50 is below the 100 valleno the evolve costs, so the server refuses it after the player
        // says yes.
        Me.Valleno = 50;
        EvolveWispAgreeingToTheCost();
        Assert.True(Game.Until(() => Game.Shows("You don't have enough Valleno")), Game.Screen);
        Assert.Equal(50, Me.Valleno);
        Assert.Contains(Me.Collection, o => o.CharacterId == 101 && o.Level == 1);
        Assert.Contains("Wisp 1", Shown());
    }

    [Fact]
    public void DeletingANeverSavedDeckIsRefusedByTheServer()
    {
        OpenCollection();
        Game.Call("DeckbuilderUI.OnNewDeckClicked");
        Assert.True(Game.Until(() => Game.Shows("New deck*")));
        Game.Call("DeckbuilderUI.OnDeleteDeck"); // sends the deck's ID 0
        Assert.True(Game.Until(() => Game.Shows("This deck doesn't exist")), Game.Screen);
        Assert.Single(Me.Decks(Game.Server.State));
        // The refusal leaves the unsaved deck open and unchanged.
        Assert.True(Game.Shows("New deck*"));
    }
}
