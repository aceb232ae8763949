using System.Linq;
using ServerStub;
using UnityEngine;
using Xunit;

// Battles (area 5): enter, rounds, cards and pillz, fight feedback, emotes, KO, timer, forfeit, ranking, tutorials, result.
public class BattleTests
{
    static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(o);

    static ServerPlayer Me => Game.Server.State.Players[PlayerMng.Instance.Player.ID];

    // From the start to the first round of a battle against the training NPC (socket 17 → status → Fight scene).
    // A click on the player's card (0..3), pillz given in the pillz box, fight; then the round is played to its end.
    static void PlayRound(int card, int pillz, bool fury = false)
    {
        int round = BattleMng.Instance.CurrentBattle.LocalRound;
        BattleScene.Instance.PlayerCards[card].OnClick();
        Game.Run(1); // the zoom opens the pillz box after half a second
        var box = Object.FindObjectOfType<PillzBoxUI>();
        for (int i = 0; i < pillz; i++) box.OnPlusPillz();
        if (fury) box.OnFury();
        box.OnPlayCard();
        Assert.True(Until(() => BattleScene.Instance.CurrentStep == "result" || BattleMng.Instance.CurrentBattle.LocalRound > round && BattleScene.Instance.CurrentStep == "play_card"), Game.Screen);
    }

    static bool Until(System.Func<bool> condition, float seconds = 30) { bool ok = Game.Until(condition, seconds); if (!ok) Dump(); return ok; }

    static void Dump() { System.IO.File.WriteAllLines("/tmp/bt/dbg.txt", Debug.Lines); System.IO.File.WriteAllText("/tmp/bt/screen.txt", Game.Screen); }

    static ServerBattle EnterBattle(int ruleId = 2, int opponentId = 9003)
    {
        Game.StartAsNewPlayer();
        Assert.True(Until(() => Game.Server.IsSocketValid(PlayerMng.Instance.Player.ID)));
        Game.Run(3); // Home settles (its player refresh and transition) before the match is made
        var b = Game.Server.StartBattle(PlayerMng.Instance.Player.ID, ruleId, opponentId);
        bool ok = Game.Until(() => Game.Scene == "Fight" && BattleScene.Instance != null && BattleScene.Instance.CurrentStep == "play_card");
        Dump();
        Assert.True(ok, Game.Screen);
        return b;
    }

    [Fact]
    public void EnterABattle()
    {
        var b = EnterBattle();
        Assert.Equal(b.Id, BattleMng.Instance.CurrentBattle.ID);
        Assert.True(Game.Shows(PlayerMng.Instance.Player.Name) && Game.Shows("Punchingbot"), Game.Screen);
        Assert.All(b.Sides.SelectMany(s => s.Cards), k => Assert.True(Game.Shows((string)Game.Server.State.Character(k.CharacterId)["name"]), Game.Screen));
        Assert.Equal(4, BattleScene.Instance.PlayerCards.Count(c => c.CardInBattle != null));
        Assert.True(BattleScene.Instance.WeatherButton.activeSelf); // the training NPC's battle has the sun
    }


    [Fact]
    public void PlayACard()
    {
        var b = EnterBattle();
        PlayRound(0, 3);
        var mine = b.Sides[0].Cards[0];
        Assert.Equal((0, 3, 9), (mine.RoundPlayed, mine.PillzUsed, b.Sides[0].Pillz));
        var theirs = b.Sides[1].Played(0);
        var (winner, loser) = mine.RoundWon ? ("Guest", b.Sides[1]) : ("Punchingbot", b.Sides[0]);
        Assert.Equal(12 - (mine.RoundWon ? mine : theirs).Damage, loser.Life);
        Assert.True(Game.Shows((mine.RoundWon ? "Player's Wisp (3 pillz) won the round" : "Opponent's Moira (3 pillz) won the round")), Game.Screen);
        Assert.True(Game.Shows(loser.Life.ToString()), Game.Screen);
    }

    [Fact]
    public void PlayTheRounds()
    {
        var b = EnterBattle();
        for (int i = 0; i < 4 && BattleScene.Instance.CurrentStep != "result"; i++)
        {
            PlayRound(i, 2);
            if (BattleScene.Instance.CurrentStep != "result") // the HUDs show the lives of the server's state
                Assert.Equal(new[] { b.Sides[0].Life, b.Sides[1].Life }, new[] { BattleScene.Instance.PlayerInBattleUI, BattleScene.Instance.OpponentInBattleUI }
                    .Select(ui => ui.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Select(t => int.TryParse(t.text, out int v) ? v : -1).First(v => v >= 0)));
        }
        Assert.Equal("done", b.Status);
        Assert.Equal(4, b.Sides.Sum(s => s.Cards.Count(k => k.RoundWon)) + (b.Ko ? 4 - b.Round : 0));
        Assert.True(Until(() => BattleScene.Instance.ResultUI.isActiveAndEnabled), Game.Screen);
    }

    [Fact]
    public void FollowWhatHappens()
    {
        var b = EnterBattle();
        PlayRound(0, 3); PlayRound(1, 3);
        var log = Object.FindObjectOfType<BattleLogUI>();
        Assert.Equal(2, UnityEngine.UI.ScreenText.ActiveTexts().Count(t => t.Contains("won the round against")) / 2);
        Dump();
    }

    [Fact]
    public void Emotes()
    {
        EnterBattle();
        var mine = BattleScene.Instance.PlayerInBattleUI.EmotesUI;
        mine.OnEmotesLayout(); // the stand-in's layout (a placeholder) starts open: this first click folds it
        Game.Run(1);
        mine.OnEmotesLayout();
        var layout = Field<Transform>(mine, "emotesLayout");
        Assert.True(Until(() => layout.childCount >= 26 && !Field<bool>(mine, "isAnimatingEmotesLayout")));
        layout.GetChild(3).GetComponent<EmoteButtonPrefab>().OnClick();
        Assert.True(Field<GameObject>(mine, "emoteBubble").activeSelf);
        Assert.True(Field<bool>(mine, "isEmoteOnCooldown"));
        Game.Run(0.4f); // the layout folds; the 3 s cooldown goes on
        mine.OnEmotesLayout(); // on cooldown: the emotes stay closed
        Assert.False(Field<Transform>(mine, "emotesLayout").gameObject.activeSelf);

        var theirs = BattleScene.Instance.OpponentInBattleUI.EmotesUI;
        Game.Server.PushToPlayer(PlayerMng.Instance.Player.ID, "2:3");
        Assert.True(Until(() => Field<GameObject>(theirs, "emoteBubble").activeSelf));
        Assert.True(Until(() => !Field<GameObject>(theirs, "emoteBubble").activeSelf));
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
        PlayRound(0, 8); // Wisp (Ghostown) wins
        Assert.True(b.Ko && b.WinnerId == PlayerMng.Instance.Player.ID);
        Dump();
        Assert.True(Until(() => Object.FindObjectOfType<GhostownKOEffect>() != null), Game.Screen);
    }

    [Fact]
    public void TurnClock()
    {
        var b = EnterBattle();
        b.RoundStart = ServerState.Now - 86; // 4 s left
        StatusHandler.GetStatusNow();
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
        Assert.True(Until(() => BattleScene.Instance.ResultUI.isActiveAndEnabled), Game.Screen);
        Assert.Equal(("left", 9003), (b.Status, b.WinnerId));
    }

    [Fact]
    public void LiveRankingPanel()
    {
        Game.StartAsNewPlayer();
        var alice = Game.Server.State.FindPlayer("alice");
        alice.TourneyScore = 30; alice.NbTourneyFights = 3;
        Assert.True(Until(() => Game.Server.IsSocketValid(PlayerMng.Instance.Player.ID)));
        Game.Run(3);
        Game.Server.StartBattle(PlayerMng.Instance.Player.ID, 10);
        Assert.True(Until(() => Game.Scene == "Fight" && Game.Shows("Tourney ranking") && Game.Shows("alice") && Game.Shows("30 pts")), Game.Screen);
        BattleScene.Instance.OnFoldUnfoldLeftRankingPanel();
    }

    [Fact]
    public void FightTutorialAndDialogs()
    {
        Game.Start();
        Game.Server.State.NewPlayer["onboarding"] = new System.Text.Json.Nodes.JsonObject { ["isFightDone"] = false, ["tutorialNPCID"] = 9001 };
        Assert.True(Until(() => LoginScene.Instance != null && LoginScene.Instance.isActiveAndEnabled && Game.Scene == "Login"));
        Game.Call("LoginScene.OnNewPlayer");
        Assert.True(Until(() => Game.Scene == "Fight" && Game.Shows("To play, you must have a deck")), Game.Screen);
        TutorialView.Instance.OnTutorialLineAction();
        Assert.True(Until(() => Game.Shows("A deck is like a bus")), Game.Screen);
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
        Me.Xp = Me.XpMax - 5;
        BattleScene.Instance.OnForfeitFight();
        GenericPopupView.Instance.OnYes();
        Assert.True(Until(() => BattleScene.Instance.ResultUI.isActiveAndEnabled && Game.Shows("Level up")), Game.Screen);
        Assert.Equal(2, Me.Level);
        Dump();
        BattleScene.Instance.ResultUI.OnMenu(false);
        Assert.True(Until(() => Game.Scene == "Home"), Game.Screen);
    }
}
