/*
 * Covers the Play view, rooms, daily boxes, matchmaking, challenges, events, tourney timing and
 * training fights against the server stub. The helpers bring a new player to the Play view with
 * its seven mode tiles, into a mode's first room, or into the free fight room with the Alice
 * player (1001) already placed there. Other players act through Game.CallAs, and server pushes are
 * made with PushToPlayer and a numeric code string, so a test can drive both sides of a challenge
 * or a queue. Actions that depend on pushes first wait until the player's socket is valid.
 * Assertions check the screen and the stub's player records together.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using ServerStub;
using UnityEngine;
using Xunit;

// Rooms and matchmaking (area 4): modes, rooms, daily boxes, matchmaking, challenges, events, tourney times, training fights.
public class RoomsTests
{
    /// <summary>
    /// Looks up the stub's record by the client's current player ID, so changes here act on the
    /// server side of the logged-in account.
    /// </summary>
    static ServerPlayer Me => Game.Server.State.Players[PlayerMng.Instance.Player.ID];
    /// <summary>
    /// The stub's player 1001, a second account the tests move between rooms and act as through
    /// Game.CallAs.
    /// </summary>
    static ServerPlayer Alice => Game.Server.State.Players[1001];
    static RoomView Room => HomeScene.Instance.RoomView;
    static bool RoomShown => Room.isActiveAndEnabled;

    /// <summary>
    /// Only tiles with a mode bound are counted; seven of them means the Play view has loaded.
    /// </summary>
    static ModePrefab[] Tiles() => UnityEngine.Object.FindObjectsOfType<ModePrefab>().Where(m => m.Mode != null).ToArray();
    /// <summary>
    /// First throws when no tile has that rule, failing the test at once.
    /// </summary>
    static ModePrefab Tile(int rule) => Tiles().First(m => m.Mode.ID == rule);
    /// <summary>
    /// Returns null when the named player is not listed, which tests use to check that someone left
    /// the room.
    /// </summary>
    static PlayerInRoomPrefab InRoom(string name) => UnityEngine.Object.FindObjectsOfType<PlayerInRoomPrefab>().FirstOrDefault(p => p.Player != null && p.Player.Name == name);

    /// <summary>From the start to the Play view with its mode tiles.</summary>
    static void StartOnPlay()
    {
        Game.StartAsNewPlayer();
        Game.Call("HomeView.OnPlay");
        Assert.True(Game.Until(() => Tiles().Length == 7), Game.Screen);
    }

    /// <summary>From the Play view into the first room of a mode, its players listed.</summary>
    static void EnterRoom(int rule)
    {
        Tile(rule).OnClick();
        // A room counts as entered once it lists either this player or the Punchingbot NPC that
        // training rooms show.
        Assert.True(Game.Until(() => RoomShown && (InRoom(PlayerMng.Instance.Player.Name) != null || InRoom("Punchingbot") != null)), Game.Screen);
    }

    /// <summary>From the start to the free fight room, where alice is, with the socket logged in.</summary>
    static void EnterAlicesRoom()
    {
        StartOnPlay();
        // Her room is set before entering, so the first room list already includes her.
        Alice.RoomID = 1;
        EnterRoom(ModesConfig.FREE_FIGHT);
        // Waiting for a valid socket is needed before challenges, since those arrive as pushes.
        Assert.True(Game.Until(() => InRoom("alice") != null && Game.Server.IsSocketValid(Me.Id)), Game.Screen);
    }

    [Fact]
    public void PickAGameMode()
    {
        StartOnPlay();
        Assert.True(Game.Shows("Level 10+"), Game.Screen);                 // Survivor, locked for a new player
        Assert.True(Game.Until(() => Game.Shows("Double XP in Training all weekend!")), Game.Screen); // the live-news ticker
        // The level lock label on the Survivor tile is red.
        Assert.Equal(Color.red, Tile(ModesConfig.SURVIVOR).GetComponentsInChildren<TMPro.TextMeshProUGUI>(true).First(t => t.text == "Level 10+").color);
        Assert.True(Game.Shows("1<size=32>/5</size>"), Game.Screen);       // Tourney daily box gauge
        Assert.True(Game.Shows("2<size=28> active events"), Game.Screen);
        Tile(ModesConfig.SURVIVOR).OnClick();
        Assert.True(Game.Until(() => Game.Shows("This mode is locked until you reach level 10!")), Game.Screen);
        Tile(ModesConfig.FREE_FIGHT).OnClick();
        // Entering free fight sets the player's room to 1 on the server.
        Assert.True(Game.Until(() => RoomShown && Me.RoomID == 1), Game.Screen);
        Assert.Equal("Free Fight", Room.Room.Name);
    }

    [Fact]
    public void EnterARoomAndLeaveIt()
    {
        EnterAlicesRoom();
        Assert.True(Game.Shows("Anything goes"), Game.Screen);
        // A player's own entry has no challenge button; other players' entries do.
        Assert.False(InRoom(Me.Name).ChallengeButton.activeSelf);
        Assert.True(InRoom("alice").ChallengeButton.activeSelf);

        Game.Call("RoomView.OnDecks");
        Assert.True(Game.Until(() => Game.Shows("Starter deck")), Game.Screen);
        Game.Call("RoomView.OnMoreRoomInfos");
        // The info and ranking buttons open links; the last opened link must carry the mode or the
        // ranking in its query.
        Assert.Contains("gamemode=freefight", Application.OpenedURLs.Last());
        Game.Call("RoomView.OnRanking");
        Assert.Contains("ranking=battlepoints", Application.OpenedURLs.Last());

        Game.Call("RoomView.OnBack");
        // Leaving resets the server room to 0 and the room's player list is gone.
        Assert.True(Game.Until(() => !RoomShown && Me.RoomID == 0), Game.Screen);
        Assert.Null(InRoom("alice"));
    }

    [Fact]
    public void OpenTheDailyBoxOncePerDay()
    {
        StartOnPlay();
        EnterRoom(ModesConfig.FREE_FIGHT);
        long valleno = Me.Valleno;
        Game.Call("RoomView.OnDailyBox");
        Assert.True(Game.Until(() => Room.DailyBox.IsOpen), Game.Screen);
        // The opened box gives 200 valleno and shows the rewards view.
        Assert.Equal(valleno + 200, Me.Valleno);
        Assert.True(RewardsView.Instance.isActiveAndEnabled);

        Game.Call("RoomView.OnDailyBox"); // the harmless mistake: already opened today
        Assert.True(Game.Until(() => Game.Shows("You already opened this Daily Box today!")), Game.Screen);
        // A second open the same day gives nothing more.
        Assert.Equal(valleno + 200, Me.Valleno);
        Game.Call("RoomView.OnBack"); // the Play view counts the boxes opened today
        Assert.True(Game.Until(() => Game.Shows("Daily Boxes 1/5")), Game.Screen);
    }

    [Fact]
    public void ATilesDailyBoxOpensOnceFull()
    {
        StartOnPlay();
        // The training tile's box is not full for a new player, so it answers with the fights
        // still needed.
        Tile(ModesConfig.TRAINING).OnDailyBox();
        Assert.True(Game.Shows("You have to play 3 more fights to unlock this Daily Box!"), Game.Screen);
        Tile(ModesConfig.FREE_FIGHT).OnDailyBox();
        // The free fight box is already full, so it opens from the tile and the day's count
        // becomes 1 of 5.
        Assert.True(Game.Until(() => RewardsView.Instance.isActiveAndEnabled && Game.Shows("Daily Boxes 1/5")), Game.Screen);
        Tile(ModesConfig.FREE_FIGHT).OnDailyBox();
        Assert.True(Game.Shows("You already opened this Daily Box today!"), Game.Screen);
    }

    [Fact]
    public void ARoomListsItsPlayersAtOnce()
    {
        Game.StartAsNewPlayer();
        Game.Start(keepSession: true); // the game started again (the helper's first fight leaves the Dojo before its list comes)
        Assert.True(Game.Until(() => Game.Scene == "Home" && HomeScene.Instance.HomeView.isActiveAndEnabled), Game.Screen);
        Game.Call("HomeView.OnPlay");
        Assert.True(Game.Until(() => Tiles().Length == 7), Game.Screen);
        // The time is taken before entering so the wait for the list can be measured.
        float entered = Time.time;
        EnterRoom(ModesConfig.FREE_FIGHT);
        // The list must come with the entry itself, well before the list's 10 s refresh.
        Assert.True(Time.time - entered < 10, "listed at the list's 10 s refresh only");
    }

    [Fact]
    public void FindAMatchOrCancelIt()
    {
        StartOnPlay();
        EnterRoom(ModesConfig.FREE_FIGHT);
        Assert.True(Game.Until(() => Game.Server.IsSocketValid(Me.Id)));
        Game.Call("RoomView.OnFight");
        Assert.True(Game.Until(() => MatchmakingView.Instance.isActiveAndEnabled && Game.Shows("estimated)")), Game.Screen);
        Assert.True(MatchmakingMng.Instance.InQueue);
        // The stub stores a queue state for the player, starting with "1_", while queued.
        Assert.StartsWith("1_", Me.MatchmakingState);
        Game.Call("MatchmakingView.OnCancelMatchmaking");
        Assert.True(Game.Until(() => !MatchmakingView.Instance.gameObject.activeSelf), Game.Screen);
        // Cancelling clears the server's queue state.
        Assert.Null(Me.MatchmakingState);

        Game.Call("RoomView.OnFight");
        Assert.True(Game.Until(() => MatchmakingMng.Instance.InQueue && Me.MatchmakingState != null));
        Game.Call("MatchmakingView.OnDeckMatchmaking");
        // The deck view shown during matchmaking lists the eight cards of the deck.
        Assert.True(Game.Until(() => DeckInMatchmakingView.Instance.GetComponentsInChildren<CardUIPrefab>().Length == 8), Game.Screen);
        Game.CallAs(Alice, "battles.quickBattle", new JsonObject { ["battleRuleID"] = 1 }); // an opponent: 16, the game acks, then 17
        Assert.True(Game.Until(() => MatchmakingMng.Instance.BattleID != 0 && !MatchmakingMng.Instance.InQueue), Game.Screen);
        Assert.Equal(Game.Server.State.OngoingBattle(Me.Id).Id, MatchmakingMng.Instance.BattleID);
        // Both players end in the same battle, the one the stub lists as ongoing for this player.
        Assert.Equal(Alice.BattleID, Me.BattleID);
        Assert.Null(Me.MatchmakingState);
    }

    [Fact]
    public void ChallengeAPlayerAndAnswerAChallenge()
    {
        EnterAlicesRoom();
        InRoom("alice").OnChallenge();
        Assert.True(Game.Shows("Add a message to your challenge"), Game.Screen);
        // The message is typed into the popup's input before confirming.
        GenericPopupView.Instance.GetComponentInChildren<TMPro.TMP_InputField>().text = "gl hf";
        GenericPopupView.Instance.OnYes();
        Assert.True(Game.Until(() => Game.Shows("Waiting for alice to answer your challenge...")), Game.Screen);
        // The stub records who challenged Alice.
        Assert.Equal(Me.Id, Alice.ChallengedBy);
        Game.CallAs(Alice, "battles.refuseChallenge", new JsonObject { ["playerID"] = Me.Id });
        Assert.True(Game.Until(() => Game.Shows("alice refused your challenge")), Game.Screen);

        // A challenge in the other direction, whose message is shown in the popup.
        Game.CallAs(Alice, "battles.challenge", new JsonObject { ["playerID"] = Me.Id, ["message"] = "rematch?" });
        Assert.True(Game.Until(() => Game.Shows("alice challenges you!")), Game.Screen);
        Assert.True(Game.Shows("rematch?"), Game.Screen);
        GenericPopupView.Instance.OnYes();
        Assert.True(Game.Until(() => MatchmakingMng.Instance.BattleID != 0), Game.Screen);
        Assert.Equal(Game.Server.State.OngoingBattle(Me.Id).Id, MatchmakingMng.Instance.BattleID);
        Assert.Equal(Alice.BattleID, Me.BattleID);
    }

    [Fact]
    public void JoinAnEvent()
    {
        StartOnPlay();
        Tile(ModesConfig.EVENTS).OnClick();
        Assert.True(Game.Until(() => Game.Shows("Harbour League") && Game.Shows("Ghost Night Cup")), Game.Screen);
        UnityEngine.Object.FindObjectsOfType<EventInListPrefab>().Last().OnEnter();
        // The last event in the list is room 21; entering it shows the room with its description.
        Assert.True(Game.Until(() => RoomShown && Me.RoomID == 21 && Game.Shows("A cup fought after dark.")), Game.Screen);
        // The event list closes once the room is shown.
        Assert.True(Game.Until(() => !HomeScene.Instance.EventRoomsView.gameObject.activeSelf));
    }

    [Fact]
    public void TourneyTimesComeFromTheClientParameters()
    {
        StartOnPlay();
        var planning = Game.Server.State.TourneyPlanning()["planning"].AsArray();
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), start = (long)planning[0]["startUnixtime"], end = (long)planning[0]["endUnixtime"];
        // A tourney counts as running from its start included to its end excluded.
        bool running = start <= now && now < end;
        Assert.Equal(running, TourneyMng.Instance.IsTourneyRunning());
        int left = running ? TourneyMng.Instance.GetCurrentTournamentPeriodInSecondsFromNow() : TourneyMng.Instance.GetNextTournamentPeriodInSecondsFromNow();
        // A 2 s margin on both sides allows for the time passed between reading the clock and the
        // client's own reading.
        Assert.InRange(left, (running ? end : (long)planning[1]["startUnixtime"]) - now - 2, (running ? end : (long)planning[1]["startUnixtime"]) - now + 2);
        Assert.True(Game.Shows(running ? "Ongoing tournament" : "Next tourney in"), Game.Screen);
        string countdown = TextUtils.GetTimerTextFromSecondsLeft(left);
        Assert.True(Game.Until(() => Game.Shows(TextUtils.GetTimerTextFromSecondsLeft(left - 2))), Game.Screen); // the 1 s tick
        // The first countdown text is gone, so the timer is really counting down.
        Assert.False(Game.Shows(countdown));
    }

    [Fact]
    public void WaitForATrainingFight()
    {
        StartOnPlay();
        EnterRoom(ModesConfig.TRAINING);
        InRoom("Punchingbot").OnChallenge();
        // The loading view shows as soon as the NPC is challenged, before the battle exists.
        Assert.True(TrainingLoadingView.Instance.isActiveAndEnabled);
        Assert.True(Game.Until(() => MatchmakingMng.Instance.BattleID != 0), Game.Screen);
        Assert.Equal(Game.Server.State.OngoingBattle(Me.Id).Id, MatchmakingMng.Instance.BattleID);

        Game.Call("RoomView.OnBack"); // the NPC is no longer in the player's room: the loading hides, the error shows
        Assert.True(Game.Until(() => Me.RoomID == 0));
        // Challenges NPC 900001 directly, without going through a room list.
        MatchmakingMng.Instance.ChallengeNpc(new Player(new Data(new System.Collections.Generic.Dictionary<string, object> { { "id", 900001 } })));
        Assert.True(Game.Until(() => Game.Shows("This opponent is not in your room")), Game.Screen);
        Assert.True(Game.Until(() => !TrainingLoadingView.Instance.gameObject.activeSelf));
    }

    [Fact]
    public void FightingWithADeckThatBreaksTheRoomFormatIsRefused()
    {
        StartOnPlay();
        EnterRoom(ModesConfig.TOURNEY); // its banlist has Hollow Jack, in the starter deck
        // Waits for the decks to be fetched and the room to find the starter deck incompatible.
        Assert.True(Game.Until(() => Game.Server.Log.Count(c => c == "collections.decks") >= 1 && !Room.IsDeckCompatible));
        Game.Call("RoomView.OnFight");
        Assert.True(Game.Shows("Your deck is not compatible with this room's format"), Game.Screen);
        Game.Run(1);
        // The refused fight sends no queue request.
        Assert.Null(Me.MatchmakingState);
        Assert.False(MatchmakingMng.Instance.InQueue);
        Game.Call("RoomView.OnClickOnFormat"); // why: the room's format
        Assert.True(Game.Shows("Banned: Hollow Jack, Foreman Kruger"), Game.Screen);
    }

    [Fact]
    public void TheQueueStateFollowsTheSocket()
    {
        StartOnPlay();
        EnterRoom(ModesConfig.FREE_FIGHT);
        Assert.True(Game.Until(() => Game.Server.IsSocketValid(Me.Id)));
        Game.Server.PushToPlayer(Me.Id, "13:"); // matchmaking down
        Assert.True(Game.Until(() => !MatchmakingMng.Instance.IsOnline));
        Game.Call("RoomView.OnFight");
        Assert.True(Game.Shows("Matchmaking is down, try again later"), Game.Screen);
        // While matchmaking is down, a fight does not queue the player on the server.
        Assert.Null(Me.MatchmakingState);
        Game.Server.PushToPlayer(Me.Id, "14:");
        Assert.True(Game.Until(() => MatchmakingMng.Instance.IsOnline));

        Game.Call("RoomView.OnFight");
        Assert.True(Game.Until(() => MatchmakingMng.Instance.InQueue));
        MatchmakingMng.Instance.StartMatchmaking(ModesConfig.FREE_FIGHT); // queued twice: the server refuses, the queue stays
        Assert.True(Game.Until(() => Game.Shows("You are already in matchmaking")), Game.Screen);
        // The refusal leaves the client still queued.
        Assert.True(MatchmakingMng.Instance.InQueue);

        Game.Run(1.5f); // the save is written once a second
        Game.Start(keepSession: true); // coming back while queued: the socket's state (15) shows the queue again
        Assert.True(Game.Until(() => Game.Scene == "Home" && MatchmakingView.Instance.isActiveAndEnabled && Game.Shows("Free Fight")), Game.Screen);
        Assert.True(MatchmakingMng.Instance.InQueue);
        Game.Server.PushToPlayer(Me.Id, "18:"); // already queued elsewhere: out of the queue here
        // After the push, the player is out of the queue and the matchmaking view is closed.
        Assert.True(Game.Until(() => !MatchmakingMng.Instance.InQueue && !MatchmakingView.Instance.gameObject.activeSelf));
    }

    [Fact]
    public void ModesRoomsAndDailyBoxesAreFoundByTheirRules()
    {
        StartOnPlay();
        var rules = BattleRulesMng.Instance;
        // There is no battle rule for the Coliseum mode.
        Assert.Null(rules.GetBattleRule(ModesConfig.COLISEUM));
        // The event rule holds rooms 20 and 21.
        Assert.Equal(new long[] { 20, 21 }, rules.GetBattleRule(ModesConfig.EVENTS).Rooms.Select(r => r.ID));
        Assert.Equal(ModesConfig.DAILY_BOX_FREE_FIGHT, rules.GetDailyBoxForMode(ModesConfig.FREE_FIGHT).ID);
        Assert.Null(rules.GetDailyBoxForMode(ModesConfig.EVENTS));
        // The events tile hides its daily box buttons, while free fight shows them.
        Assert.False(Tile(ModesConfig.EVENTS).DBButtonGroup.activeSelf);
        Assert.True(Tile(ModesConfig.FREE_FIGHT).DBButtonGroup.activeSelf);
        Tile(ModesConfig.EVENTS).OnClick(); // the event rooms are loaded again: known rooms are kept once
        Assert.True(Game.Until(() => Game.Shows("Ghost Night Cup")));
        // After reloading, the event rule still holds exactly two rooms, so no duplicates are
        // added.
        Assert.Equal(2, rules.GetBattleRule(ModesConfig.EVENTS).Rooms.Count);

        EnterRoom(ModesConfig.TRAINING); // a box not full yet
        Game.Call("RoomView.OnDailyBox");
        Assert.True(Game.Shows("You have to play 3 more fights to unlock this Daily Box!"), Game.Screen);
        // The stub's training box stays unopened (OpenedUntil 0).
        Assert.Equal(0, Game.Server.State.DailyBoxes(Me).First(b => b.Id == ModesConfig.DAILY_BOX_TRAINING).OpenedUntil);

        Me.TutorialsDone = 2; // fewer than the five base tutorials: only the Dojo and Training stay open
        Game.Call("RoomView.OnBack");
        Game.Call("PlayView.OnBack");
        Assert.True(Game.Until(() => HomeScene.Instance.HomeView.isActiveAndEnabled));
        Game.Call("HomeView.OnPlay");
        // The tiles are rebuilt after the change, and the rules now report the five tutorials as
        // not done.
        Assert.True(Game.Until(() => Tiles().Length == 7 && !rules.HasDoneFiveTutorials()), Game.Screen);
        Tile(ModesConfig.FREE_FIGHT).OnClick();
        // Free fight is refused with the tutorial message, while Training still opens below.
        Assert.True(Game.Shows("Finish the base five tutorials first"), Game.Screen);
        EnterRoom(ModesConfig.TRAINING);
    }
    [Fact]
    public void FightASenseiOfTheDojo()
    {
        StartOnPlay();
        EnterRoom(ModesConfig.TUTORIAL);
        Assert.True(Game.Until(() => InRoom("Rounds") != null), Game.Screen); // Sensei 6, the first lesson not done yet
        InRoom("Rounds").OnChallenge();
        Assert.True(Game.Until(() => Game.Scene == "Fight" && Game.Shows("Sensei 6") && Game.Shows("The side that lost the round plays first the next one.")), Game.Screen);
        // The opponent on side 1 of the ongoing battle is the NPC 900016.
        Assert.Equal(900016, Game.Server.State.OngoingBattle(Me.Id).Sides[1].PlayerId);
    }

    [Fact]
    public void APlayerWhoseGameClosedLeavesTheRoom()
    {
        EnterAlicesRoom();
        // Waits until the stub lists a socket for player 1001; disposing it at the end of the
        // using closes her game.
        using (Game.SocketOf(1001)) Assert.True(Game.Until(() => { lock (Game.Server.Sockets) return Game.Server.Sockets.Any(k => k.PlayerId == 1001); })); // alice's game, closed
        var alice = InRoom("alice").Player;
        // Her server room becomes 0 and she leaves the list; this wait gets a longer limit of 200.
        Assert.True(Game.Until(() => Alice.RoomID == 0 && InRoom("alice") == null, 200), Game.Screen);
        MatchmakingMng.Instance.ChallengePlayer(alice); // as from her profile
        GenericPopupView.Instance.OnYes();
        // The challenge is refused because she is no longer in this player's room.
        Assert.True(Game.Until(() => Game.Shows("This player is not in your room")), Game.Screen);
    }
    [Fact]
    public void ATourneyFightWithItsLiveRanking()
    {
        StartOnPlay();
        // Her room is the tourney room the player enters next, so her challenge can be answered
        // there.
        Alice.RoomID = 3; // her deck meets the tourney's format
        EnterRoom(ModesConfig.TOURNEY);
        Assert.True(Game.Until(() => Game.Server.IsSocketValid(Me.Id)));
        Game.CallAs(Alice, "battles.challenge", new JsonObject { ["playerID"] = Me.Id, ["message"] = "" });
        Assert.True(Game.Until(() => Game.Shows("alice challenges you!")), Game.Screen);
        GenericPopupView.Instance.OnYes();
        Assert.True(Game.Until(() => Game.Scene == "Fight" && Game.Shows("Tourney ranking")), Game.Screen);
        Game.Run(2);
        // Counts the ranking requests so far, to prove the end of the fight asks for the ranking
        // again.
        int asked = Game.Server.Log.Count(c => c == "rankings.getShort");
        Game.CallAs(Alice, "battles.quit", new JsonObject { ["id"] = Me.BattleID }); // the fight ends: 57, the ranking again
        Assert.True(Game.Until(() => Game.Server.Log.Count(c => c == "rankings.getShort") > asked), Game.Screen);
        // The won tourney fight gives this player a tourney score of 10.
        Assert.Equal(10, Me.TourneyScore);
    }
}
