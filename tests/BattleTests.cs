using System.Linq;
using ServerStub;
using UnityEngine;
using Xunit;

// Battles (area 5): enter, rounds, cards and pillz, fight feedback, emotes, KO, timer, forfeit, ranking, tutorials, result.
public class BattleTests
{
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
        Assert.True(Game.Until(() => BattleScene.Instance.CurrentStep == "result" || BattleMng.Instance.CurrentBattle.LocalRound > round && BattleScene.Instance.CurrentStep == "play_card"), Game.Screen);
    }

    static void Dump() { System.IO.File.WriteAllLines("/tmp/bt/dbg.txt", Debug.Lines); System.IO.File.WriteAllText("/tmp/bt/screen.txt", Game.Screen); }

    static ServerBattle EnterBattle(int ruleId = 2, int opponentId = 9003)
    {
        Game.StartAsNewPlayer();
        Assert.True(Game.Until(() => Game.Server.IsSocketValid(PlayerMng.Instance.Player.ID)));
        var b = Game.Server.StartBattle(PlayerMng.Instance.Player.ID, ruleId, opponentId);
        Assert.True(Game.Until(() => Game.Scene == "Fight" && BattleScene.Instance != null && BattleScene.Instance.CurrentStep == "play_card"), Game.Screen);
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
    public void PlayTheRoundsToTheResult()
    {
        var b = EnterBattle();
        PlayRound(0, 3); PlayRound(1, 3); PlayRound(2, 3); PlayRound(3, 0);
        Dump();
        Assert.Equal("done", b.Status);
        Assert.True(Game.Until(() => BattleScene.Instance.ResultUI.isActiveAndEnabled), Game.Screen);
    }
}
