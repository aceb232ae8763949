/*
 * Drives the client through team battles end to end and checks both the client managers and
 * Game.Server.State. The player acts through view handlers named in Game.Call, while the seeded
 * teammate calls the server directly through Game.CallAs. NewTeam and ToBans build the shared
 * starting path: a new player, the team draft mode, a team, then ready, matchmaking and a
 * confirmed match that lands in the bans step. Most waits poll a condition with Game.Until and
 * report Game.Screen on failure. The forfeit test writes a battle straight into the server state
 * under its lock, and Field reads private view fields by reflection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using ServerStub;
using UnityEngine;
using Xunit;

// Team battles (area 6): team, invitation, team matchmaking, the team battle's steps, bans and picks,
// team deck, forfeit and result, against the server stand-in.
public class TeamBattleTests
{
    const int Alice = 1001; // seeded player: the teammate, playing on her own device (her calls go straight to the server)

    /// <summary>
    /// Reads the teammate's record in the server state, so tests can call as her or set her score
    /// without going through a client.
    /// </summary>
    static ServerPlayer AliceOnServer => Game.Server.State.Players[Alice];
    static Team MyTeam => TeamBattleMng.Instance.CurrentTeam;
    /// <summary>
    /// Null when there is no team or the team has no battle yet, which the search test relies on
    /// after stopping matchmaking.
    /// </summary>
    static TeamBattle Battle => MyTeam?.TeamBattle;
    static bool Shown(MonoBehaviour view) => view.gameObject.activeSelf;

    /// <summary>Home, Play, the team draft room, then a new team, with the AI as teammate or not.</summary>
    static void NewTeam(bool withAI)
    {
        Game.StartAsNewPlayer();
        Game.Call("HomeView.OnPlay");
        // Mode?.ID skips mode prefabs that carry no mode, and the wait covers the mode list being
        // filled asynchronously after Play.
        Assert.True(Game.Until(() => Object.FindObjectsOfType<ModePrefab>().Any(m => m.Mode?.ID == ModesConfig.TEAM_DRAFT)), Game.Screen);
        Object.FindObjectsOfType<ModePrefab>().First(m => m.Mode?.ID == ModesConfig.TEAM_DRAFT).OnClick();
        Assert.True(Game.Until(() => HomeScene.Instance.RoomView.isActiveAndEnabled), Game.Screen);
        Game.Call(withAI ? "RoomView.OnTeamWithAI" : "RoomView.OnMyTeam");
        // The expected team size is 2 with the AI as teammate and 1 without, so this also proves
        // the AI was added.
        Assert.True(Game.Until(() => Shown(TeamBattleMatchmakingView.Instance) && MyTeam.Players.Count == (withAI ? 2 : 1)), Game.Screen);
    }

    /// <summary>With the AI: ready, find opponents (an AI team), confirm the match.</summary>
    static void ToBans()
    {
        NewTeam(withAI: true);
        Game.Call("TeamBattleMatchmakingView.OnReady");
        Assert.True(Game.Until(() => MyTeam.IsEveryoneReady()));
        Game.Call("TeamBattleMatchmakingView.OnStartMatchmaking");
        Assert.True(Game.Until(() => Shown(TeamBattleFoundView.Instance)), Game.Screen);
        Game.Call("TeamBattleFoundView.OnReady");
        Assert.True(Game.Until(() => Shown(TeamBattlePicksAndBansView.Instance) && Battle.Step == TeamBattleConfig.STEP_BANS), Game.Screen);
    }

    /// <summary>
    /// First throws InvalidOperationException when no selector shows that clan, which the picks
    /// test uses to prove a banned clan is not offered.
    /// </summary>
    static void ClickClan(int clanID) =>
        TeamBattlePicksAndBansView.Instance.GetComponentsInChildren<ClanSelectorPrefab>().First(c => c.Clan.ID == clanID).OnClick();

    [Fact]
    public void FormATeamAndInviteAFriend()
    {
        NewTeam(withAI: false);
        Game.Call("TeamBattleMatchmakingView.OnInviteFriend");
        Assert.True(Game.Until(() => Game.Shows("alice")), Game.Screen);
        TeamBattleInviteView.Instance.GetComponentsInChildren<FollowerPrefab>().First(f => f.Player.Name == "alice").OnFollow();
        Assert.True(Game.Until(() => Game.Shows("Team invitation sent to alice")), Game.Screen);

        // The join goes straight to the server as the teammate, so the client only learns of it by
        // push, which the wait on two players checks.
        Game.CallAs(AliceOnServer, "teams.join", new JsonObject { ["teamID"] = MyTeam.ID }); // alice accepts
        Assert.True(Game.Until(() => MyTeam.Players.Count == 2 && Game.Shows("Waiting until everyone is ready...")), Game.Screen);

        Game.Call("TeamBattleMatchmakingView.LeaveTeam");
        Game.Call("GenericPopupView.OnYes");
        Assert.True(Game.Until(() => MyTeam == null && !Shown(TeamBattleMatchmakingView.Instance)), Game.Screen);
        // After the player leaves, the team stays on the server with the teammate as its only
        // member.
        Assert.Equal(new[] { Alice }, Game.Server.State.TeamOf(Alice).Members.Select(m => m.PlayerId));
    }

    [Fact]
    public void AnInvitationIsAnsweredByJoining()
    {
        Game.StartAsNewPlayer();
        Assert.True(Game.Until(() => Game.Server.IsSocketValid(PlayerMng.Instance.Player.ID)));
        // The teammate creates a team and invites the player, then kicks herself so the team is
        // gone before the invitation is accepted.
        Game.CallAs(AliceOnServer, "teams.create"); // a team that no longer exists when the invitation is answered
        Game.CallAs(AliceOnServer, "teams.invite", new JsonObject { ["playerID"] = PlayerMng.Instance.Player.ID });
        Assert.True(Game.Until(() => Game.Shows("alice invited you to join their team.")), Game.Screen);
        Game.CallAs(AliceOnServer, "teams.kick", new JsonObject { ["playerID"] = Alice });
        Game.Call("GenericPopupView.OnYes");
        Assert.True(Game.Until(() => Game.Shows("This team doesn't exist anymore")), Game.Screen);
        Game.Call("GenericPopupView.OnYes");
        // The team may be null or carry ID 0, because the answer to the failed join leaves an
        // empty team on the client.
        Assert.True(Game.Until(() => (MyTeam == null || MyTeam.ID == 0) && !Shown(TeamBattleMatchmakingView.Instance)), Game.Screen); // the failed join's answer holds no team

        var team = Game.CallAs(AliceOnServer, "teams.create")["Team"];
        Game.CallAs(AliceOnServer, "teams.invite", new JsonObject { ["playerID"] = PlayerMng.Instance.Player.ID });
        Assert.True(Game.Until(() => Game.Shows("alice invited you to join their team.")), Game.Screen);
        Game.Call("GenericPopupView.OnYes");
        // The second invitation is accepted while the team exists, so the client's team must match
        // the ID returned by teams.create.
        Assert.True(Game.Until(() => MyTeam != null && MyTeam.ID == (int)team["id"] && MyTeam.Players.Count == 2 && Shown(TeamBattleMatchmakingView.Instance)), Game.Screen);
    }

    [Fact]
    public void RandomTeamOfTwoPlayersMeetsAnAITeam()
    {
        Game.StartAsNewPlayer();
        Game.Call("HomeView.OnPlay");
        Assert.True(Game.Until(() => Object.FindObjectsOfType<ModePrefab>().Any(m => m.Mode?.ID == ModesConfig.TEAM_DRAFT) && Game.Server.IsSocketValid(PlayerMng.Instance.Player.ID)), Game.Screen);
        Object.FindObjectsOfType<ModePrefab>().First(m => m.Mode?.ID == ModesConfig.TEAM_DRAFT).OnClick();
        Assert.True(Game.Until(() => HomeScene.Instance.RoomView.isActiveAndEnabled), Game.Screen);
        Game.Call("RoomView.OnRandomTeam");
        // The player must already be queued, so that the teammate's quick battle and team creation
        // below can pair the two.
        Assert.True(Game.Until(() => MatchmakingMng.Instance.InQueue), Game.Screen);
        Game.CallAs(AliceOnServer, "battles.quickBattle", new JsonObject { ["battleRuleID"] = ModesConfig.TEAM_DRAFT }); // 41 to both
        // Creating the team from the quick match with the player as teammate is what takes the
        // player out of the queue and into the found view.
        Game.CallAs(AliceOnServer, "teams.create", new JsonObject { ["teamMatesIDs"] = new JsonArray(PlayerMng.Instance.Player.ID), ["fromQuickTeam"] = true });
        Assert.True(Game.Until(() => Shown(TeamBattleFoundView.Instance) && !MatchmakingMng.Instance.InQueue), Game.Screen);
        Assert.Equal(new[] { Alice, PlayerMng.Instance.Player.ID }, MyTeam.Players.Select(p => p.ID).OrderBy(i => i));
        // Teams[1] is the opposing team in the server's battle, and every one of its members must
        // be AI.
        Assert.All(Game.Server.State.TeamOf(Alice).Battle.Teams[1].Members, m => Assert.True(m.Ai));
    }

    [Fact]
    public void ReadyTeamFindsOpponentsOrStopsSearching()
    {
        NewTeam(withAI: true);
        Game.Call("TeamBattleMatchmakingView.OnStartMatchmaking");
        // Starting the search before anyone is ready only raises a popup, which is dismissed
        // before the real attempt.
        Assert.True(Game.Until(() => Game.Shows("Everyone in the team must be ready")), Game.Screen);
        Game.Call("GenericPopupView.OnYes");

        Game.Call("TeamBattleMatchmakingView.OnReady");
        Assert.True(Game.Until(() => MyTeam.IsEveryoneReady()));
        Game.Call("TeamBattleMatchmakingView.OnStartMatchmaking");
        Assert.True(Game.Until(() => TeamBattleMng.Instance.IsInMatchmaking && Game.Shows("Searching opponents")), Game.Screen);
        Game.Call("TeamBattleMatchmakingView.OnStopMatchmaking");
        Assert.True(Game.Until(() => !TeamBattleMng.Instance.IsInMatchmaking), Game.Screen);
        // Lets time pass after stopping, so a match that arrived late would show up in Battle.
        Game.Run(3);
        Assert.Null(Battle); // no opponents once the search is stopped

        Game.Call("TeamBattleMatchmakingView.OnStartMatchmaking");
        // Restarting the search with everyone ready reaches the found view, which then counts
        // ready players across both teams.
        Assert.True(Game.Until(() => Shown(TeamBattleFoundView.Instance) && Game.Shows("3/4 players ready")), Game.Screen);
        Assert.True(Game.Until(() => !Shown(TeamBattleMatchmakingView.Instance)));
    }

    [Fact]
    public void ConfirmedMatchGoesToBansWithTurns()
    {
        ToBans();
        // The player created the team, so the bans turn starts with the player.
        Assert.Equal(PlayerMng.Instance.Player.ID, Battle.PlayerIDStepTurn); // the first turn is the leader's
        Assert.True(Game.Shows("Select up to two clans to ban"), Game.Screen);
    }

    [Fact]
    public void BannedClansCantBePickedAndPicksLeadToDecks()
    {
        ToBans();
        ClickClan(1);
        // Clicking a selected clan again unselects it, so only clan 1 remains selected and the ban
        // below yields exactly that list.
        ClickClan(3); ClickClan(3); // two clans selected, then the second one unselected
        Assert.False(Game.Shows("You can't ban more than"), Game.Screen);
        Game.Call("TeamBattlePicksAndBansView.OnBanClan");
        // After the ban, the picks turn comes back to the player, since the AI teammate takes no
        // turn that the test has to wait through.
        Assert.True(Game.Until(() => Battle.Step == TeamBattleConfig.STEP_PICKS && Battle.PlayerIDStepTurn == PlayerMng.Instance.Player.ID), Game.Screen);
        Assert.Equal(new List<int> { 1 }, Battle.GetBannedClans());

        ClickClan(2);
        Assert.Throws<System.InvalidOperationException>(() => ClickClan(1)); // a banned clan isn't offered in the picks
        Game.Call("TeamBattlePicksAndBansView.OnPickClans");
        // The wait checks both that the pick of clan 2 reached the battle and that the turn
        // returned to the player before finishing.
        Assert.True(Game.Until(() => Battle.GetPlayerInTeamBattle().Picks.Contains(2) && Battle.PlayerIDStepTurn == PlayerMng.Instance.Player.ID), Game.Screen);
        Game.Call("TeamBattlePicksAndBansView.OnRandomOrFinishPickClans");
        Assert.True(Game.Until(() => Battle.Step == TeamBattleConfig.STEP_DECKS && Shown(TeamBattleDeckBuilderView.Instance)), Game.Screen);
        // Finishing with one clan picked keeps clan 2 first and leaves 0 in the second slot.
        Assert.Equal(new List<int> { 2, 0 }, Battle.GetPlayerInTeamBattle().Picks);
    }

    [Fact]
    public void TeamDeckOfEightCardsWithinTheStarsIsSent()
    {
        ToBans();
        Game.Call("TeamBattlePicksAndBansView.OnSkipBanClan");
        Assert.True(Game.Until(() => Battle.Step == TeamBattleConfig.STEP_PICKS && Battle.PlayerIDStepTurn == PlayerMng.Instance.Player.ID));
        Game.Call("TeamBattlePicksAndBansView.OnRandomOrFinishPickClans"); // nothing picked: two clans at random
        Assert.True(Game.Until(() => Shown(TeamBattleDeckBuilderView.Instance) && Game.Shows("(Max. 25)")), Game.Screen);

        List<CardInDeck> cards = null;
        // The pickable cards arrive through a callback, so the test polls until the list is set,
        // then checks every card belongs to a picked clan.
        TeamBattleHandler.GetPickableCharacters(Battle.GetPlayerInTeamBattle().Picks, c => cards = c);
        Assert.True(Game.Until(() => cards != null));
        Assert.All(cards, c => Assert.Contains(c.ClanID, Battle.GetPlayerInTeamBattle().Picks));
        // Taking the eight highest-level cards pushes the star total above 25, which the red color
        // tag on the counter shows.
        foreach (var card in cards.OrderByDescending(c => c.Level).Take(8)) TeamBattleDeckBuilderView.Instance.OnClickOnCard(card);
        Assert.Contains(UnityEngine.UI.ScreenText.ActiveTexts(), t => t.StartsWith("<color=#FF0600>") && t.EndsWith("(Max. 25)")); // over 25 stars: in red

        // Clicking the same eight cards again removes them, which is why one grid card afterwards
        // reads as 1 of 8.
        foreach (var card in cards.OrderByDescending(c => c.Level).Take(8)) TeamBattleDeckBuilderView.Instance.OnClickOnCard(card);
        TeamBattleDeckBuilderView.Instance.GetComponentsInChildren<CollectionCardHandlerPrefab>().First().SpawnedCard.OnClick(); // a card of the grid goes in the deck
        Assert.True(Game.Shows(">1</color>/8"), Game.Screen);
        Game.Call("TeamBattleDeckBuilderView.OnAutoDeck"); // then a whole deck of the picked clans
        Assert.True(Game.Until(() => Game.Shows("8</color>/8")), Game.Screen);
        var lines = TeamBattleDeckBuilderView.Instance.GetComponentsInChildren<CardLineInDeckPrefab>();
        // First needs a deck card above its minimum level, because only such a card can be lowered
        // in the info popup.
        lines.First(l => l.Card.Level > l.Card.LevelMin).OnLongTouch(); // a deck card's level lowered in its info popup: the stars follow
        InfoCardView.Instance.OnPreviousLoreEvo();
        InfoCardView.Instance.Hide();
        // The expected star total is summed from the deck lines after the lowering, so it checks
        // the counter follows the popup's change.
        Assert.True(Game.Until(() => Game.Shows(lines.Sum(l => l.Card.Level) + "</color>(Max. 25)") && !Shown(InfoCardView.Instance)), Game.Screen);
        Game.Call("TeamBattleDeckBuilderView.OnConfirmDeck");
        Assert.True(Game.Until(() => Battle.Step == TeamBattleConfig.STEP_BATTLES), Game.Screen);
        // Members[0] is the player who created the team, and the deck read here is what the server
        // stored on confirmation.
        var deck = Game.Server.State.TeamOf(PlayerMng.Instance.Player.ID).Members[0].Deck;
        Assert.Equal(8, deck.Count);
        // The summed levels must fall between 8 and 25, with the upper bound matching the "(Max.
        // 25)" cap the view shows.
        Assert.InRange(deck.Sum(d => (int)d["level"]), 8, 25);
        TeamBattleDeckBuilderView.Instance.Show(); // opened again once sent (as on a return to the game): the sent deck is shown
        Assert.True(Game.Shows("8</color>/8") && Game.Shows(deck.Sum(d => (int)d["level"]) + "</color>(Max. 25)"), Game.Screen);
    }

    [Fact]
    public void TeamForfeitsWhenBothVoteAndSeesTheResult()
    {
        NewTeam(withAI: false);
        Game.CallAs(AliceOnServer, "teams.join", new JsonObject { ["teamID"] = MyTeam.ID });
        // With the player at 1000 the team averages 1200, and the same change, 20 x -0.76 = -15.2,
        // rounds to 985 for the player and 1385 for the teammate.
        AliceOnServer.TeamScore = 1400; // the team's average (1200) is above the AI team's (1000): losing costs more
        var server = Game.Server.State.TeamOf(Alice);
        var opponents = new ServerTeam { Id = 99 };
        opponents.Members.AddRange(new[] { new TeamMember { PlayerId = 98, Name = "AI 98", Ai = true }, new TeamMember { PlayerId = 97, Name = "AI 97", Ai = true } });
        // The battle is written into the server state under its lock, linking both teams to it, so
        // the forfeit vote starts from the battles step without bans, picks or decks.
        lock (Game.Server.State)
        {
            var battle = new ServerTeamBattle { Id = 50, Step = TeamBattleConfig.STEP_BATTLES, Teams = { server, opponents } };
            server.Battle = opponents.Battle = battle;
        }
        Game.CallAs(AliceOnServer, "teambattles.forfeit", new JsonObject { ["teamBattleID"] = 50 }); // alice starts a forfeit vote
        Assert.True(Game.Until(() => Shown(TeamBattleForfeitView.Instance)), Game.Screen);
        Game.Call("TeamBattleForfeitView.OnForfeit");
        Assert.True(Game.Until(() => Battle.Step == TeamBattleConfig.STEP_RESULT && Shown(TeamBattleResultView.Instance)), Game.Screen);
        Assert.False(Battle.Result.HasWon());
        Assert.Equal(985, Battle.Result.GetPlayerInResult().NewScore); // 1000 + 20 x (0 - 0.76)
        Assert.Equal(1385, AliceOnServer.TeamScore);
        Game.Call("TeamBattleResultView.OnContinue");
        // After Continue, the server no longer holds any team for the player.
        Assert.True(Game.Until(() => !Shown(TeamBattleResultView.Instance) && Game.Server.State.TeamOf(PlayerMng.Instance.Player.ID) == null));
    }

    /// <summary>
    /// Reads the fight's status under the same lock on the server state that guards writes to it,
    /// because the loop below polls it while fights run.
    /// </summary>
    static bool Playing(ServerBattle fight) { lock (Game.Server.State) return fight.Status == "playing"; }

    /// <summary>
    /// Reads a private instance field by name. A wrong name makes GetField return null and fails on
    /// GetValue, and a wrong type fails the cast.
    /// </summary>
    static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(o);

    [Fact]
    public void FightAlongsideTheTeammateThenTheTeamResult()
    {
        ToBans();
        Game.Call("TeamBattlePicksAndBansView.OnSkipBanClan");
        Assert.True(Game.Until(() => Battle.Step == TeamBattleConfig.STEP_PICKS && Battle.PlayerIDStepTurn == PlayerMng.Instance.Player.ID));
        Game.Call("TeamBattlePicksAndBansView.OnRandomOrFinishPickClans");
        Assert.True(Game.Until(() => Shown(TeamBattleDeckBuilderView.Instance)), Game.Screen);
        List<CardInDeck> cards = null;
        TeamBattleHandler.GetPickableCharacters(Battle.GetPlayerInTeamBattle().Picks, c => cards = c);
        Assert.True(Game.Until(() => cards != null));
        // Taking the eight lowest-level cards keeps the deck under the star cap, so the
        // confirmation is accepted.
        foreach (var card in cards.OrderBy(c => c.Level).Take(8)) TeamBattleDeckBuilderView.Instance.OnClickOnCard(card);
        Game.Call("TeamBattleDeckBuilderView.OnConfirmDeck");

        // step 5: the player's own fight, against the member at the same place in the other team, with the teammate's UI
        int me = PlayerMng.Instance.Player.ID;
        var team = Game.Server.State.TeamOf(me);
        Assert.True(Game.Until(() => Game.Scene == "Fight" && BattleScene.Instance != null && BattleScene.Instance.CurrentStep == "play_card"), Game.Screen);
        var mine = team.Battle.Fights.First(f => f.Side(me) != null);
        Assert.Equal(mine.Id, BattleMng.Instance.CurrentBattle.ID);
        // The client's battle IDs must equal the server's fights in the same order.
        Assert.Equal(team.Battle.Fights.Select(f => (int)f.Id), Battle.BattlesIDs);
        Assert.True(Shown(BattleScene.Instance.TeamMateInBattleUI));
        // The teammate panel in the player's fight shows Members[1], and the fight's cards are the
        // first four of the player's sent deck.
        Assert.Equal(team.Members[1].PlayerId, Field<PlayerInTeamBattle>(BattleScene.Instance.TeamMateInBattleUI, "mate").ID);
        Assert.Equal(team.Members[0].Deck.Take(4).Select(d => (int)d["id"]), mine.Side(me).Cards.Select(k => k.CharacterId));
        BattleScene.Instance.TeamMateInBattleUI.OnNeedHelp();
        Assert.True(Field<GameObject>(BattleScene.Instance.TeamMateInBattleUI, "askedMate").activeSelf);
        Game.Server.PushToPlayer(me, "49:"); // the mate asks for help (toclient:<id>:49, forwarded by the server)
        Assert.True(Game.Until(() => Field<GameObject>(BattleScene.Instance.TeamMateInBattleUI, "helpBubbleGroup").activeSelf), Game.Screen);

        var mates = team.Battle.Fights.First(f => f != mine); // the mate's fight, watched, then back to the player's own
        BattleScene.Instance.TeamMateInBattleUI.OnWatchMateFight();
        Assert.True(Game.Until(() => BattleScene.Instance?.CurrentBattleID == mates.Id && BattleScene.Instance.CurrentStep == "play_card"), Game.Screen);
        // While watching, the panel swaps roles, so its mate is the player, and the watched fight
        // shows the teammate's name and the AI opponent's.
        Assert.True(Game.Shows(team.Members[1].Name) && Game.Shows(mates.Sides[1].Npc["name"].ToString()), Game.Screen);
        Assert.Equal(me, Field<PlayerInTeamBattle>(BattleScene.Instance.TeamMateInBattleUI, "mate").ID);
        var notMine = new JsonObject { ["id"] = mates.Id, ["characterInBattleID"] = mates.Sides[0].Cards[0].InBattleId, ["pillz"] = 0 };
        // Playing a card in the watched fight as the player is refused by the server with "Invalid
        // battle".
        Assert.Equal("Invalid battle", Assert.Throws<ServerError>(() => Game.CallAs(Game.Server.State.Players[me], "battles.play", notMine)).Message); // watched, not played
        BattleScene.Instance.CardInBattleZoomedUI.OpenZoom(BattleScene.Instance.PlayerCards[1]); // a tip for the mate's second card
        BattleScene.Instance.CardInBattleZoomedUI.TeamBattleTipUI.OnNextPillz();
        BattleScene.Instance.CardInBattleZoomedUI.TeamBattleTipUI.OnSendTip();
        Assert.Contains("Play me on round", Field<TMPro.TextMeshPro>(BattleScene.Instance.BattleTips[1], "tipText").text);
        BattleScene.Instance.TeamMateInBattleUI.OnWatchMyFight();
        Assert.True(Game.Until(() => BattleScene.Instance?.CurrentBattleID == mine.Id && BattleScene.Instance.CurrentStep == "play_card"), Game.Screen);
        BattleScene.Instance.TeamMateInBattleUI.OnWatchMateFight(); // again, and back at once: before the watched fight's scene starts its round (2.5 s)
        Assert.True(Game.Until(() => BattleScene.Instance?.CurrentBattleID == mates.Id), Game.Screen);
        BattleScene.Instance.TeamMateInBattleUI.OnWatchMyFight();
        Assert.True(Game.Until(() => BattleScene.Instance?.CurrentBattleID == mine.Id && BattleScene.Instance.CurrentStep == "play_card"), Game.Screen);
        Game.Server.PushToPlayer(me, "50:1_2_3_1"); // the mate's tip: the first card on round 3 with 2 pillz and fury
        Assert.True(Game.Until(() => Field<TMPro.TextMeshPro>(BattleScene.Instance.BattleTips[0], "tipText").text?.Contains("fury") == true), Game.Screen);

        // The card index follows the round, so round one plays the first card. Each round waits
        // for the local round and for no other-battle wait screen, plays with two extra pillz,
        // then waits until the server round moves on or the fight ends.
        for (int round = 0; Playing(mine); round++)
        {
            Assert.True(Game.Until(() => BattleScene.Instance?.CurrentBattleID == mine.Id && BattleScene.Instance.CurrentStep == "play_card" && BattleMng.Instance.CurrentBattle.LocalRound == round + 1 && !BattleScene.Instance.WaitingOtherBattleGroup.activeSelf), Game.Screen);
            BattleScene.Instance.PlayerCards[round].OnClick();
            // Gives the pillz box time to appear after the card click before it is looked up.
            Game.Run(1);
            var box = Object.FindObjectOfType<PillzBoxUI>();
            for (int i = 0; i < 2; i++) box.OnPlusPillz();
            box.OnPlayCard();
            Assert.True(Game.Until(() => mine.Round > round || mine.Status != "playing"), Game.Screen);
        }
        Assert.True(Game.Until(() => BattleScene.Instance != null && Shown(BattleScene.Instance.SmallResultUI)), Game.Screen); // the mate's fight goes on
        // The small result panel shows the player's remaining life as stored on the server side of
        // the fight.
        Assert.Equal(mine.Side(me).Life.ToString(), Field<TMPro.TextMeshProUGUI>(BattleScene.Instance.SmallResultUI, "playerHealthText").text);
        Assert.True(Game.Until(() => BattleScene.Instance?.CurrentBattleID == mates.Id), Game.Screen); // then watched to its end
        Assert.True(Game.Until(() => Game.Scene == "Home" && Shown(TeamBattleResultView.Instance), 60), Game.Screen); // an AI fight's round every 12 s
        var b = team.Battle;
        Assert.Equal(6, b.Step);
        Assert.All(b.Fights, f => Assert.NotEqual("playing", f.Status));
        // Each team's life in the battle must equal the sum, over its members, of the life of that
        // member's side in whichever fight holds them.
        Assert.Equal(b.Teams.Select(t => t.Members.Sum(m => b.Fights.Select(f => f.Side(m.PlayerId)).First(s => s != null).Life)), b.Teams.Select(t => b.Life[t.Id]));
        // Comparing with the lowest life means the player wins only with strictly more life than
        // the other team, and a tie counts as a loss.
        Assert.Equal(b.Life[team.Id] > b.Life.Values.Min(), Battle.Result.HasWon());
    }
}
