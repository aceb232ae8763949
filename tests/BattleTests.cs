/*
 * Drives the game client and the in-process server stub together through battles. Each test starts
 * a player, has the server start a battle, and waits with Game.Until for the client's scene or
 * battle step. It then checks both the screen (Game.Shows) and the server's ServerBattle.
 * EnterBattle must run before PlayRound, which reads BattleScene.Instance. Field reads the
 * client's private fields by reflection, and the static Seen set collects texts shown during
 * rounds, across all tests.
 */
using System.Linq;
using ServerStub;
using UnityEngine;
using Xunit;

// Battles (area 5): enter, rounds, cards and pillz, fight feedback, emotes, KO, timer, forfeit, ranking, tutorials, result.
public class BattleTests
{
    /// <summary>
    /// GetField returns null for a wrong name or a field that is not an instance non-public one,
    /// and then GetValue throws NullReferenceException; a wrong T throws InvalidCastException.
    /// </summary>
    static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(o);

    /// <summary>
    /// Looks up the server's record of the player the client is logged in as; it throws
    /// KeyNotFoundException if the server has no player with that ID.
    /// </summary>
    static ServerPlayer Me => Game.Server.State.Players[PlayerMng.Instance.Player.ID];

    // A click on the player's card (0..3), pillz given in the pillz box, fight; then the round is played to its end.
    static void PlayRound(int card, int pillz, bool fury = false)
    {
        // The round before the play is kept so the wait below can tell that the next round has
        // begun.
        int round = BattleMng.Instance.CurrentBattle.LocalRound;
        BattleScene.Instance.PlayerCards[card].OnClick();
        Game.Run(1); // the zoom opens the pillz box after half a second
        var box = Object.FindObjectOfType<PillzBoxUI>();
        for (int i = 0; i < pillz; i++) box.OnPlusPillz();
        if (fury) box.OnFury();
        box.OnPlayCard();
        // && binds tighter than ||, so the wait ends on the result step, or once the local round
        // has moved past the saved one and the scene is back at play_card. Every active text is
        // added to Seen on each check, so short-lived texts are caught; on timeout the screen dump
        // is the assertion message.
        Assert.True(Until(() => { Seen.UnionWith(UnityEngine.UI.ScreenText.ActiveTexts()); return BattleScene.Instance.CurrentStep == "result" || BattleMng.Instance.CurrentBattle.LocalRound > round && BattleScene.Instance.CurrentStep == "play_card"; }), Game.Screen);
    }

    /// <summary>
    /// Static, so it keeps texts from earlier tests until cleared; FollowWhatHappens clears it
    /// before reading it.
    /// </summary>
    static readonly System.Collections.Generic.HashSet<string> Seen = new System.Collections.Generic.HashSet<string>(); // texts shown while rounds are played

    static bool Until(System.Func<bool> condition) => Game.Until(condition);

    // From the start to the first round of a battle against the training NPC (socket 17 → status → Fight scene).
    static ServerBattle EnterBattle(int ruleId = 2, int opponentId = 900001)
    {
        Game.StartAsNewPlayer();
        // The server must hold a valid socket for this player before StartBattle, since the client
        // reaches the Fight scene from what the server sends it.
        Assert.True(Until(() => Game.Server.IsSocketValid(PlayerMng.Instance.Player.ID)));
        Game.Run(3); // Home settles (its player refresh and transition) before the match is made
        var b = Game.Server.StartBattle(PlayerMng.Instance.Player.ID, ruleId, opponentId);
        Assert.True(Until(() => Game.Scene == "Fight" && BattleScene.Instance != null && BattleScene.Instance.CurrentStep == "play_card"), Game.Screen);
        return b;
    }

    [Fact]
    public void EnterABattle()
    {
        var b = EnterBattle();
        // The client's battle must be the one the server created.
        Assert.Equal(b.Id, BattleMng.Instance.CurrentBattle.ID);
        Assert.True(Game.Shows(PlayerMng.Instance.Player.Name) && Game.Shows("Punchingbot"), Game.Screen);
        // Every card of both sides must appear on screen under its character's name from the
        // server's characters.
        Assert.All(b.Sides.SelectMany(s => s.Cards), k => Assert.True(Game.Shows((string)Game.Server.State.Character(k.CharacterId)["name"]), Game.Screen));
        Assert.Equal(4, BattleScene.Instance.PlayerCards.Count(c => c.CardInBattle != null));
        Assert.True(BattleScene.Instance.WeatherButton.activeSelf); // the training NPC's battle has the sun
    }

    [Fact]
    public void PlayACard()
    {
        var b = EnterBattle();
        // Checks that closing the zoom before the pillz box opens leaves no box behind and logs no
        // exception; the two runs give 0.34 s and then more than 0.5 s in all.
        BattleScene.Instance.PlayerCards[1].OnClick(); // a card zoomed, then closed before its pillz box comes (at 0.5 s)
        Game.Run(0.085f); // 0.34 s of game time (x4)
        BattleScene.Instance.CardInBattleZoomedUI.CloseZoom();
        Game.Run(0.3f);
        Assert.False(BattleScene.Instance.CardInBattleZoomedUI.IsInfoOrPillzboxOpen());
        Assert.DoesNotContain(Debug.Lines, l => l.StartsWith("Exception: "));
        PlayRound(0, 3);
        var mine = b.Sides[0].Cards[0];
        // Card 0 fought in round 0 with 3 pillz, so the side has 12 − 3 = 9 pillz left.
        Assert.Equal((0, 3, 9), (mine.RoundPlayed, mine.PillzUsed, b.Sides[0].Pillz));
        var theirs = b.Sides[1].Played(0);
        var loser = mine.RoundWon ? b.Sides[1] : b.Sides[0];
        // Lives start at 12 here: the side that lost the round has 12 minus the damage of the card
        // that won it.
        Assert.Equal(12 - (mine.RoundWon ? mine : theirs).Damage, loser.Life);
        Assert.True(Game.Shows((mine.RoundWon ? "Player's Wisp (3 pillz) won the round" : "Opponent's Moira (3 pillz) won the round")), Game.Screen);
        Assert.True(Game.Shows(loser.Life.ToString()), Game.Screen);
    }

    [Fact]
    public void PlayTheRounds()
    {
        var b = EnterBattle();
        // At most four rounds, one card per round with 2 pillz each; the loop stops early if a KO
        // brings the result.
        for (int i = 0; i < 4 && BattleScene.Instance.CurrentStep != "result"; i++)
        {
            PlayRound(i, 2);
            if (BattleScene.Instance.CurrentStep != "result") // the HUDs show the lives of the server's state
                Assert.Equal(new[] { b.Sides[0].Life, b.Sides[1].Life }, new[] { BattleScene.Instance.PlayerInBattleUI, BattleScene.Instance.OpponentInBattleUI }
                    .Select(ui => ui.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Select(t => int.TryParse(t.text, out int v) ? v : -1).First(v => v >= 0)));
        }
        Assert.Equal("done", b.Status);
        // Each round is counted once. A KO adds the rounds left unplayed. Round is 1 after the
        // first play (as the pillz test checks), so a KO in the third round gives 3 won rounds +
        // (4 − 3) = 4.
        Assert.Equal(4, b.Sides.Sum(s => s.Cards.Count(k => k.RoundWon)) + (b.Ko ? 4 - b.Round : 0));
        Assert.True(Until(() => Game.Shows("Lvl 3")), Game.Screen); // the result shows the players (the NPC is level 3)
    }

    [Fact]
    public void FollowWhatHappens()
    {
        var b = EnterBattle();
        // Cleared because other tests' rounds also add to it.
        Seen.Clear();
        PlayRound(0, 3); PlayRound(1, 3);
        Assert.Contains("+6", Seen); // the player's Wisp: Attack +6
        Assert.Contains("+1", Seen); // the opponent's Moira: Power +1
        Assert.Contains(Seen, t => t.Contains("Opponent's Anvil (3 pillz) won the round against player's Moira (3 pillz)") && t.Contains("Opponent's Moira (3 pillz) won the round against player's Wisp (3 pillz)"));
        // First throws if "38" was never shown; the shown value must equal the attack the server
        // computed for the opponent's second card.
        Assert.Equal(b.Sides[1].Cards[1].Attack.ToString(), Seen.First(t => t == "38")); // 5 power x 4 + 10 ability + 8 clan bonus
    }

    [Fact]
    public void Emotes()
    {
        EnterBattle();
        var mine = BattleScene.Instance.PlayerInBattleUI.EmotesUI;
        mine.OnEmotesLayout();
        var layout = Field<Transform>(mine, "emotesLayout");
        // Waits until at least 26 emote buttons are laid out and the opening animation is over, so
        // the click hits a button in place.
        Assert.True(Until(() => layout.childCount >= 26 && !Field<bool>(mine, "isAnimatingEmotesLayout")));
        layout.GetChild(3).GetComponent<EmoteButtonPrefab>().OnClick();
        // The click shows the player's bubble and starts the cooldown at once.
        Assert.True(Field<GameObject>(mine, "emoteBubble").activeSelf);
        Assert.True(Field<bool>(mine, "isEmoteOnCooldown"));
        Game.Run(0.4f); // the layout folds; the 3 s cooldown goes on
        mine.OnEmotesLayout(); // on cooldown: the emotes stay closed
        Assert.False(Field<Transform>(mine, "emotesLayout").gameObject.activeSelf);

        var theirs = BattleScene.Instance.OpponentInBattleUI.EmotesUI;
        // A message pushed by the server shows the opponent's bubble, which then hides by itself.
        Game.Server.PushToPlayer(PlayerMng.Instance.Player.ID, "2:3");
        Assert.True(Until(() => Field<GameObject>(theirs, "emoteBubble").activeSelf));
        Assert.True(Until(() => !Field<GameObject>(theirs, "emoteBubble").activeSelf));
        // After muting, a second pushed emote must not show the bubble within a second.
        theirs.OnMute();
        Game.Server.PushToPlayer(PlayerMng.Instance.Player.ID, "2:4");
        Game.Run(1);
        Assert.False(Field<GameObject>(theirs, "emoteBubble").activeSelf);
    }

    [Fact]
    public void KOWinShowsTheClansKOEffect()
    {
        var b = EnterBattle();
        b.Sides[1].Life = 1; // the opponent is one hit from KO
        var before = (Me.Valleno, Me.Xp);
        PlayRound(0, 8); // Wisp (Ghostown) wins
        Assert.True(b.Ko && b.WinnerId == PlayerMng.Instance.Player.ID);
        Assert.Equal((before.Valleno + 50, before.Xp + 40), (Me.Valleno, Me.Xp)); // a win's rewards: 50 valleno, 40 XP
        Assert.True(Until(() => Object.FindObjectOfType<GhostownKOEffect>() != null), Game.Screen);
    }

    [Fact]
    public void TurnClock()
    {
        var b = EnterBattle();
        // 86 s elapsed with 4 s left implies a 90 s round; the server's round start is moved back
        // directly.
        b.RoundStart = ServerState.Now - 86; // 4 s left
        // Asks for the status at once, so the client reads the moved round start without waiting
        // for its next poll.
        StatusHandler.GetStatusNow();
        // The clock must count down (00:02) before the timeout message, and the server marks the
        // battle "timeout".
        Assert.True(Until(() => Game.Shows("00:02")), Game.Screen);
        Assert.True(Until(() => Game.Shows("You didn't play on time")), Game.Screen);
        Assert.Equal("timeout", b.Status);
    }

    [Fact]
    public void Forfeit()
    {
        var b = EnterBattle();
        BattleScene.Instance.OnForfeitFight();
        Assert.True(Game.Shows("Do you really want to forfeit this fight?"));
        GenericPopupView.Instance.OnYes();
        Assert.True(Until(() => BattleScene.Instance.CurrentStep == "result" && b.Status == "left"), Game.Screen);
        // Forfeiting gives the win to the training NPC, the default opponent of EnterBattle.
        Assert.Equal(900001, b.WinnerId);
    }

    [Fact]
    public void LiveRankingPanel()
    {
        Game.StartAsNewPlayer();
        var alice = Game.Server.State.FindPlayer("alice");
        // Set before the battle starts, so the live ranking panel shows alice's 30 points.
        alice.TourneyScore = 30; alice.NbTourneyFights = 3;
        Assert.True(Until(() => Game.Server.IsSocketValid(PlayerMng.Instance.Player.ID)));
        Game.Run(3);
        Game.Server.StartBattle(PlayerMng.Instance.Player.ID, 10);
        Assert.True(Until(() => Game.Scene == "Fight" && Game.Shows("Tourney ranking") && Game.Shows("alice") && Game.Shows("30 pts")), Game.Screen);
    }

    [Fact]
    public void FightTutorialLinesShowAndAdvance()
    {
        Game.Start();
        // Changed before the new player is created, so the new player starts with the fight
        // tutorial against NPC 9001.
        Game.Server.State.NewPlayer["onboarding"] = new System.Text.Json.Nodes.JsonObject { ["isFightDone"] = false, ["tutorialNPCID"] = 9001 };
        // The login scene must be active before its new-player action is called.
        Assert.True(Until(() => LoginScene.Instance != null && LoginScene.Instance.isActiveAndEnabled && Game.Scene == "Login"));
        Game.Call("LoginScene.OnNewPlayer");
        Assert.True(Until(() => Game.Scene == "Fight" && Game.Shows("To play, you must have a deck")), Game.Screen);
        TutorialView.Instance.OnTutorialLineAction();
        Assert.True(Until(() => Game.Shows("A deck is like a bus")), Game.Screen);

        var first = BattleMng.Instance.CurrentBattle.ID; // once it is over, the result leads to the next tutorial NPC, whose battle has its own lines
        BattleMng.Instance.Forfeit();
        // Waits until the result is loaded (its private field set) before leaving, or OnMenu would
        // act with no result.
        Assert.True(Until(() => Game.Shows("Lvl 1") && Field<Result>(BattleScene.Instance.ResultUI, "result") != null), Game.Screen);
        BattleScene.Instance.ResultUI.OnMenu(true);
        Assert.True(Until(() => BattleMng.Instance.CurrentBattle.ID != first && Game.Shows("Pick a character and give it pillz")), Game.Screen);
        // The server records the tutorial fight as done.
        Assert.True(Me.Onboarding["isFightDone"].GetValue<bool>());
    }

    [Fact]
    public void FightDialogsPlayInTheRounds()
    {
        EnterBattle(); // the player's Wisp has a line in the seed
        Assert.True(Until(() => Game.Shows("Boo! The old quarter is mine.")), Game.Screen);
    }

    [Fact]
    public void SeeTheResultThenHome()
    {
        var b = EnterBattle();
        // Five XP short of the maximum, so the lost fight's XP crosses XpMax and takes the player
        // to level 2.
        Me.Xp = Me.XpMax - 5;
        BattleScene.Instance.OnForfeitFight();
        GenericPopupView.Instance.OnYes();
        Assert.True(Until(() => Game.Shows("Lvl 3") && Game.Shows("Level up") && Game.Shows("xp x10")), Game.Screen); // the XP reward of a lost fight
        Assert.Equal(2, Me.Level);
        BattleScene.Instance.ResultUI.OnMenu(false);
        Assert.True(Until(() => Game.Scene == "Home"), Game.Screen);
    }

    [Fact]
    public void PillzStopAtWhatThePlayerHasAndTheServerRefusesWrongPlays()
    {
        var b = EnterBattle();
        BattleScene.Instance.PlayerCards[0].OnClick();
        Game.Run(1);
        var box = Object.FindObjectOfType<PillzBoxUI>();
        for (int i = 0; i < 20; i++) box.OnPlusPillz(); // the harmless mistake: more pillz than the player has
        box.OnSlot(15);
        // Twenty presses and slot 15 still give only 12, all the pillz the player has.
        Assert.Equal(12, Field<int>(box, "pillzPlayed"));
        box.OnFury(); // fury takes 3 of the 12
        Assert.Equal(9, Field<int>(box, "pillzPlayed"));
        box.OnPlayCard();
        Assert.True(Until(() => b.Round == 1), Game.Screen);
        // The server records 9 pillz and fury, and the side has 0 left: 12 − 9 − 3 for the fury.
        Assert.Equal((9, true, 0), (b.Sides[0].Cards[0].PillzUsed, b.Sides[0].Cards[0].Fury, b.Sides[0].Pillz));

        // Calls battles.play directly, past the UI. It waits for the answer and gives the first
        // error's message, or "" when there is none.
        string Play(long card, int pillz)
        {
            string error = null; bool done = false;
            API.DoSingleApiCall(new APICall("battles.play", new System.Collections.Generic.Dictionary<string, object> { { "id", b.Id }, { "characterInBattleID", card }, { "pillz", pillz }, { "fury", false } },
                (data, errors) => { error = errors != null && errors.HasErrors() ? errors.Errors[0].Message : ""; done = true; }));
            Assert.True(Until(() => done));
            return error;
        }
        // Three plays the server must refuse: a card that already fought, a pillz the side no
        // longer has, and a card of the other side.
        Assert.Equal("This character has already fought", Play(b.Sides[0].Cards[0].InBattleId, 0));
        Assert.Equal("You don't have enough pillz", Play(b.Sides[0].Cards[1].InBattleId, 1));
        Assert.Equal("This character is not in your team", Play(b.Sides[1].Cards[1].InBattleId, 0));
    }

    [Fact]
    public void AnInvalidBattleGoesBackHome()
    {
        var b = EnterBattle();
        // The battle is deleted on the server only; the status asked for next must make the client
        // drop its battle and return Home.
        Game.Server.State.Battles.Remove(b.Id); // the server no longer knows this battle
        StatusHandler.GetStatusNow();
        Assert.True(Until(() => Game.Scene == "Home"), Game.Screen);
        Assert.Null(BattleMng.Instance.CurrentBattle);
    }
}
