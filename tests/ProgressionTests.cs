using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

// Progression (area 10): missions, objectives, season pass, level rewards, new season, calendar, slot machine, workshop.
public class ProgressionTests
{
    /// <summary>
    /// Reads the server stub's record of the signed-in player, so assertions on it check server
    /// state rather than the client's copy.
    /// </summary>
    static ServerStub.ServerPlayer Me => Game.Server.State.Players[PlayerMng.Instance.Player.ID];
    /// <summary>
    /// Takes the lock on the server state, as the other direct writes in these tests do, so the
    /// progress isn't interleaved with anything else holding that lock.
    /// </summary>
    static void Progress(string action, int n = 1) { lock (Game.Server.State) Game.Server.ProgressMissions(Me, action, n); }
    static T[] Active<T>() where T : Component => Object.FindObjectsOfType<T>().Where(c => c.gameObject.activeInHierarchy).ToArray();
    /// <summary>
    /// Mission rows with no PlayerMission are skipped. Names are joined in child order, so the
    /// expected strings depend on the list's order.
    /// </summary>
    static string Listed() => string.Join(", ", HomeScene.Instance.MissionsView.GetComponentsInChildren<MissionInListPrefab>().Where(m => m.PlayerMission != null).Select(m => m.PlayerMission.Mission.Name));
    /// <summary>
    /// Reads the cauldron's private cardsLayout. Handlers without a card are left out, and names
    /// follow child order.
    /// </summary>
    static string Pool() => string.Join(", ", Field<Transform>(CauldronView.Instance, "cardsLayout").GetComponentsInChildren<CauldronCardHandlerPrefab>().Where(c => c.CardInCollection != null).Select(c => c.CardInCollection.Card.Name));
    /// <summary>
    /// Reads a private instance field by reflection. A wrong name makes GetField return null, so
    /// GetValue throws, and a wrong T fails the cast.
    /// </summary>
    static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(o);

    [Fact]
    public void FollowMissionsByKindAndFilter()
    {
        Game.StartAsNewPlayer();
        // Claiming the calendar completes "Calendar keeper", which is why the Completed filter
        // lists it further down.
        Progress("advent.claim");
        Game.Call("HomeView.OnMissions");
        Assert.True(Game.Until(() => Game.Shows("Lucky hand") && Game.Shows("Season of Sparks")), Game.Screen);
        Assert.True(Game.Shows("0/3") && Game.Shows("Spin the slot machine 3 times") && Game.Shows("1/<size=42>4</size>"), Game.Screen);

        // Each OnFilter call moves one step: All, In progress, Completed, then back to All. These
        // three calls must stay in this order.
        Game.Call("MissionsView.OnFilter"); // In progress
        Assert.True(Game.Until(() => Game.Shows("In progress") && Listed() == "Lucky hand"), Listed());
        Game.Call("MissionsView.OnFilter"); // Completed
        Assert.True(Game.Until(() => Game.Shows("Completed") && Listed() == "Calendar keeper"), Listed());

        Game.Call("MissionsView.OnFilter"); // All
        // The permanent missions are shown on the All filter, which the previous call restored.
        Game.Call("MissionsView.OnClassicPermanent");
        Assert.True(Game.Until(() => Game.Shows("Street fighter") && Game.Shows("1/5")), Game.Screen); // the first fight won
        Assert.True(Game.Shows("Complete the mission Apprentice crafter to unlock this mission"), Game.Screen);
        // "Master crafter" is locked behind "Apprentice crafter", so clicking it shows the lock
        // message instead of its rewards.
        Active<MissionInListPrefab>().First(m => m.PlayerMission?.Mission.Name == "Master crafter").OnClick();
        Assert.True(Game.Until(() => Game.Shows("This mission is locked")), Game.Screen);
        Active<MissionInListPrefab>().First(m => m.PlayerMission?.Mission.Name == "Street fighter").OnClick();
        Assert.True(Game.Until(() => Game.Shows("500 Valleno")), Game.Screen);
    }

    [Fact]
    public void ProgressShowsAsItHappensAndObjectivesLeadToTheirPlace()
    {
        Game.StartAsNewPlayer();
        // Progress is made only once the player's socket is valid, so the notifications it brings
        // can reach the client.
        Assert.True(Game.Until(() => Game.Server.IsSocketValid(Me.Id)));
        // Captured before the spin, so the sum below is exactly what the missions paid: 50 for
        // "Daily spin" and 100 for "First mission".
        long valleno = Me.Valleno;
        Progress("slotmachine.spin");
        Assert.True(Game.Until(() => Game.Shows("Lucky hand") && Game.Shows("+1")), Game.Screen);
        Assert.True(Game.Until(() => Game.Shows("Daily spin"), 20), Game.Screen); // the next one, once the first slid away
        Assert.Equal(valleno + 50 + 100, Me.Valleno); // "Daily spin" done, and with it the objective "First mission"
        Assert.True(Game.Until(() => Game.Shows("Buy a card on the market")), Game.Screen); // Home's objective: the next one
        Game.Call("ProgressedMissionsView.OnShowRewards"); // a mission done: its prizes
        Assert.True(Game.Until(() => LightRewardsView.Instance.isActiveAndEnabled && Game.Shows("x50")), Game.Screen);

        Game.Call("HomeView.OnMissions");
        Assert.True(Game.Until(() => Game.Shows("Lucky hand")));
        Game.Call("MissionsView.OnObjectives");
        Assert.True(Game.Until(() => Game.Shows("Buy a card on the market")), Game.Screen);
        // The objective is found through its private playerMission field, since its mission name
        // is not on a public member.
        Active<ObjectivePrefab>().First(o => Field<PlayerMission>(o, "playerMission")?.Mission.Name == "First purchase").OnAction(); // "go": to the market
        Assert.True(Game.Until(() => HomeScene.Instance.MarketView.isActiveAndEnabled && !HomeScene.Instance.MissionsView.isActiveAndEnabled), Game.Screen);
    }

    [Fact]
    public void AFightsEndProgressesTheMissionsCountingFightsAndWins()
    {
        Game.StartAsNewPlayer();
        Assert.True(Game.Until(() => Game.Server.IsSocketValid(Me.Id)));
        Progress("battles.fight"); // with the first fight: 2 of 3
        // Read before the forfeit, so the last assertion proves that a forfeited fight adds no
        // win.
        int wins = Me.Progression.MissionQuantity[8]; // the first fight won
        Game.Run(3);
        Game.Server.StartBattle(Me.Id);
        Assert.True(Game.Until(() => BattleScene.Instance != null && BattleScene.Instance.CurrentStep == "play_card"), Game.Screen);
        // The forfeit asks for confirmation; OnYes accepts it and ends the fight.
        BattleScene.Instance.OnForfeitFight();
        GenericPopupView.Instance.OnYes();
        Assert.True(Game.Until(() => Game.Shows("xp x10")), Game.Screen); // the result
        Game.Call("ResultUI.OnMissionProgress"); // the missions this fight progressed: a fight, not a win
        Assert.True(Game.Until(() => Game.Shows("Play 3 fights") && Game.Shows("Complete a mission")), Game.Screen);
        Assert.False(Game.Shows("Win 5 fights"));
        Assert.Equal(wins, Me.Progression.MissionQuantity[8]);
    }

    [Fact]
    public void ClimbTheSeasonPass()
    {
        Game.StartAsNewPlayer();
        Progress("advent.claim");
        Progress("slotmachine.spin", 3); // 50 + 50 points: season level 1
        // Captured after the spins, so the check at the end only counts the season level 1 claim,
        // worth 100.
        long valleno = Me.Valleno;
        Game.Call("HomeView.OnMissions");
        Assert.True(Game.Until(() => Game.Shows("Season of Sparks")));
        Game.Call("MissionsView.OpenSeasonPopup");
        Assert.True(Game.Until(() => Game.Shows("Touch to claim your season level rewards") && Game.Shows("Reach season level 2 to unlock")), Game.Screen);

        // Keyed by the private level field's ID. ToDictionary throws if two prefabs carry the same
        // level.
        var levels = Active<SeasonLevelPrefab>().ToDictionary(l => Field<SeasonLevel>(l, "level").ID);
        levels[2].OnClick(); // not reached: a preview of its rewards
        Assert.True(Game.Until(() => Game.Shows("Season level 2") && Game.Shows("10 Credits")), Game.Screen);
        // Level 1 is reached and not yet claimed, so this click claims it: the server records it
        // and adds 100.
        levels[1].OnClick();
        Assert.True(Game.Until(() => Game.Shows("You already unlocked and claimed these rewards")), Game.Screen);
        Assert.True(RewardsView.Instance.isActiveAndEnabled);
        Assert.Contains(1, Me.Progression.SeasonLevelsClaimed);
        Assert.Equal(valleno + 100, Me.Valleno);
    }

    [Fact]
    public void PlayerLevelRewards()
    {
        Game.StartAsNewPlayer();
        // Set on the server stub before the restart, so the client loads the player already at
        // level 3.
        Me.Level = 3;
        // Captured before the restart, so the expected 100 Valleno and 5 Credits are the level 2
        // and 3 prizes paid during login.
        long valleno = Me.Valleno, credits = Me.Credits;
        Game.Start(keepSession: true); // back at level 3 (Home may play the level-up and open the popup itself)
        Assert.True(Game.Until(() => Game.Scene == "Home" && PlayerMng.Instance.Player != null && PlayerMng.Instance.Player.LevelNumber == 3));
        Game.Run(2);
        // Closed whether or not Home opened it, so the popup checked next is the one opened from
        // the profile.
        Game.Call("LevelPopupView.Hide");
        PopupsMng.Instance.ProfileView.OnPlayerLevel();
        Assert.True(Game.Until(() => Game.Shows("Level 2") && Game.Shows("Level 3") && Game.Shows("Level 4")), Game.Screen);
        Assert.Equal((valleno + 100, credits + 5), (Me.Valleno, Me.Credits)); // the prizes of levels 2 and 3, given once
        Game.Call("LevelPopupView.OnClaim");
        Assert.True(Game.Until(() => LightRewardsView.Instance.isActiveAndEnabled && Game.Shows("x5")), Game.Screen);
    }

    [Fact]
    public void AtTheLastLevelTheClaimShowsThatLevelsPrizes()
    {
        Game.StartAsNewPlayer();
        Me.Level = 10; // no level after it: two levels listed, the one before and this one
        Game.Start(keepSession: true);
        Assert.True(Game.Until(() => Game.Scene == "Home" && PlayerMng.Instance.Player != null && PlayerMng.Instance.Player.LevelNumber == 10));
        Game.Run(2);
        Game.Call("LevelPopupView.Hide");
        PopupsMng.Instance.ShowLevelPopup(false);
        Assert.True(Game.Until(() => Game.Shows("Level 8") && Game.Shows("Level 10")), Game.Screen);
        Game.Call("LevelPopupView.OnClaim");
        Assert.True(Game.Until(() => LightRewardsView.Instance.isActiveAndEnabled && Game.Shows("x1000")), Game.Screen);
    }

    [Fact]
    public void NewSeasonIsAnnouncedOnce()
    {
        Game.StartAsNewPlayer();
        Assert.False(Game.Shows("A new season of MISSIONS has started!"));
        // Home gets time to settle before the season changes on the server.
        Game.Run(1.5f);
        lock (Game.Server.State) Game.Server.State.NewMissionSeason();
        Game.Start(keepSession: true);
        Assert.True(Game.Until(() => Game.Shows("A new season of MISSIONS has started!")), Game.Screen);
        // Formatted as the popup is expected to format it: local time and the short date pattern
        // of the current culture.
        string end = System.DateTimeOffset.FromUnixTimeSeconds(Game.Server.State.MissionSeasonEnd).DateTime.ToLocalTime().ToString("d", System.Globalization.CultureInfo.CurrentCulture);
        Assert.True(Game.Shows("The season ends on  " + end), Game.Screen);
        Game.Call("NewSeasonPopupView.OnDiscord");
        Game.Call("NewSeasonPopupView.OnEFCDetails");
        Assert.Contains(Application.OpenedURLs, u => u.Contains("discord"));
        Assert.Contains(Application.OpenedURLs, u => u.Contains("gamemode=efc"));
        Game.Call("NewSeasonPopupView.OnClose");
        Assert.True(Game.Until(() => !Game.Shows("A new season of MISSIONS has started!")));
        // Second login in the same season. The popup gets two seconds to appear, so the final
        // assertion can fail if the popup was announced again.
        Game.Start(keepSession: true);
        Assert.True(Game.Until(() => Game.Scene == "Home" && PlayerMng.Instance.Player != null));
        Game.Run(2);
        Assert.False(Game.Shows("A new season of MISSIONS has started!"));
    }

    [Fact]
    public void ClaimCalendarDays()
    {
        Game.StartAsNewPlayer();
        long valleno = Me.Valleno;
        Assert.True(PlayerMng.Instance.HasAdventUnclaimedRewards); // Home's calendar badge
        Game.Call("HomeView.OnAdventCalendar");
        Assert.True(Game.Until(() => Active<RewardsCalendarDayPrefab>().Length == 7 && Game.Shows("Next reward available in")), Game.Screen);
        // Days with no data are dropped. Min and Max compare the IDs as strings.
        var days = Active<RewardsCalendarDayPrefab>().Where(d => Field<RewardsCalendarDay>(d, "day") != null).ToDictionary(d => Field<RewardsCalendarDay>(d, "day")?.ID);
        string first = days.Keys.Min(), last = days.Keys.Max();
        days[first].OnClick(); // available: claimed
        Assert.True(Game.Until(() => RewardsView.Instance.isActiveAndEnabled && Me.Progression.AdventClaimed.Contains(first)));
        Assert.Equal(valleno + 100 + 100, Me.Valleno); // the day's 100, and the objective "First mission" done with "Calendar keeper"
        Assert.True(Game.Until(() => Active<RewardsCalendarDayPrefab>().Any(d => Field<RewardsCalendarDay>(d, "day")?.Claimed == true)));
        Assert.Equal("ok", Game.Call("RewardsView.OnTouch")); // the valleno tile is told from a card's
        RewardsView.Instance.Hide();

        // A day already claimed shows its rewards again without paying them, so Valleno stays at
        // the earlier +200.
        Active<RewardsCalendarDayPrefab>().First(d => Field<RewardsCalendarDay>(d, "day")?.ID == first).OnClick(); // claimed: its rewards again
        Assert.True(Game.Until(() => LightRewardsView.Instance.isActiveAndEnabled && Game.Shows("x100")), Game.Screen);
        Assert.Equal(valleno + 200, Me.Valleno);
    }

    [Fact]
    public void ACalendarCardAlreadyOwnedIsNotNew()
    {
        Game.StartAsNewPlayer();
        Game.Call("HomeView.OnAdventCalendar");
        Assert.True(Game.Until(() => Active<RewardsCalendarDayPrefab>().Length == 7));
        Active<RewardsCalendarDayPrefab>().OrderBy(d => Field<RewardsCalendarDay>(d, "day")?.ID).ElementAt(2).OnClick(); // today's: a Dockhand Lou, owned
        Assert.True(Game.Until(() => RewardsView.Instance.isActiveAndEnabled), Game.Screen);
        Game.Call("RewardsView.OnTouch");
        Assert.True(Game.Until(() => Game.Shows("Dockhand Lou")), Game.Screen);
        // The card info view gets time to open; it stays closed because the card was already
        // owned.
        Game.Run(2);
        Assert.False(InfoCardView.Instance.isActiveAndEnabled, Game.Screen);
    }

    [Fact]
    public void ACalendarDayNotYetAvailableSaysSo()
    {
        Game.StartAsNewPlayer();
        Game.Call("HomeView.OnAdventCalendar");
        Assert.True(Game.Until(() => Active<RewardsCalendarDayPrefab>().Length == 7));
        var future = Active<RewardsCalendarDayPrefab>().OrderBy(d => Field<RewardsCalendarDay>(d, "day")?.ID).Last();
        future.OnClick();
        Assert.True(Game.Until(() => Game.Shows("Not available yet")), Game.Screen);
        Assert.Empty(Me.Progression.AdventClaimed);
        // The third '-' separated part of the day's ID is expected on screen. An ID with fewer
        // parts makes the index throw.
        Assert.True(Game.Shows(Field<RewardsCalendarDay>(future, "day").ID.Split('-')[2])); // its date instead of its reward
    }

    [Fact]
    public void PlayTheSlotMachine()
    {
        Game.StartAsNewPlayer();
        Game.Call("HomeView.OnSlotMachine");
        Assert.True(Game.Until(() => Game.Shows(TextUtils.GetCleanNumber(Me.Valleno) + " Valleno") && Game.Shows("0/3 Bonus")), Game.Screen);
        var betText = Field<TMPro.TextMeshProUGUI>(SlotMachinePopupView.Instance, "betText");
        Assert.True(Game.Until(() => betText.text == "10"));
        // Bets step from 10 to 50.
        Game.Call("SlotMachinePopupView.OnNextBet");
        Assert.Equal("50", betText.text);
        Game.Call("SlotMachinePopupView.OnSpin");
        var spin = Field<UnityEngine.UI.Button>(SlotMachinePopupView.Instance, "spinBtn");
        // The spin button becomes interactable again only when the spin has finished, so this
        // waits for the whole spin.
        Assert.True(Game.Until(() => Game.Shows("Spins : <color=white>1</color>") && spin.interactable, 40), Game.Screen);
        // After the spin, the client's balance must match the server's.
        Assert.Equal(Me.Valleno, PlayerMng.Instance.Player.Valleno);
        Assert.True(Game.Shows(TextUtils.GetCleanNumber(Me.Valleno) + " Valleno"), Game.Screen);
        Assert.True(Game.Shows("Valleno spent : <color=white>50</color>"), Game.Screen);

        Game.Call("SlotMachinePopupView.OnUniqueReward");
        Assert.True(Game.Until(() => Game.Shows("Unique reward available!") && Game.Shows("Foreman Kruger (level 5)")), Game.Screen);

        Game.Call("GenericPopupView.OnYes");
        Runtime.Speed = 40f; // the seed's 8th spin brings the bonus, whose first spin wins 175 (counted by steps of 18)
        // Spin 1 was made above, so the count starts at 2. Spins 2 to 7 wait for the counter and
        // the button before the next one.
        for (int n = 2; n <= 8; n++)
        {
            long before = Me.Valleno;
            Game.Call("SlotMachinePopupView.OnSpin");
            if (n < 8) Assert.True(Game.Until(() => Game.Shows("Spins : <color=white>" + n + "</color>") && spin.interactable), Game.Screen);
            else Assert.True(Game.Until(() => Game.Shows(TextUtils.GetCleanNumber(before - 50 + 175) + " Valleno")), Game.Screen); // shown during the bonus spins
        }
    }

    [Fact]
    public void ABetAboveTheVallenoIsLowered()
    {
        Game.StartAsNewPlayer();
        Game.Call("HomeView.OnSlotMachine");
        var betText = Field<TMPro.TextMeshProUGUI>(SlotMachinePopupView.Instance, "betText");
        Assert.True(Game.Until(() => betText.text == "10"));
        // Steps past 500 would reach 1000. The bet is clamped to the player's 500 Valleno, and the
        // button stays usable.
        for (int i = 0; i < 4; i++) Game.Call("SlotMachinePopupView.OnNextBet"); // 1000 is above the 500 Valleno
        Assert.Equal("500", betText.text);
        Assert.True(Field<UnityEngine.UI.Button>(SlotMachinePopupView.Instance, "nextBetBtn").interactable);
    }

    [Fact]
    public void ASpinTheServerRefusesLeavesTheMachineUsable()
    {
        Game.StartAsNewPlayer();
        Game.Call("HomeView.OnSlotMachine");
        var betText = Field<TMPro.TextMeshProUGUI>(SlotMachinePopupView.Instance, "betText");
        Assert.True(Game.Until(() => betText.text == "10"));
        // 5 is below the 10 bet, so the server refuses the spin.
        lock (Game.Server.State) Me.Valleno = 5; // spent elsewhere meanwhile
        Game.Call("SlotMachinePopupView.OnAutoSpin");
        Assert.True(Game.Until(() => Game.Shows("Not enough Valleno")), Game.Screen);
        Assert.True(Game.Until(() => Field<UnityEngine.UI.Button>(SlotMachinePopupView.Instance, "spinBtn").interactable && Game.Shows("Spin")));
        // A refused spin changes neither the balance nor the spin count.
        Assert.Equal(5, Me.Valleno);
        Assert.True(Game.Shows("Spins : <color=white>0</color>"));
    }

    [Fact]
    public void CraftInTheWorkshop()
    {
        Game.StartAsNewPlayer();
        lock (Game.Server.State)
        {
            // A second copy of character 101 gives Wisp the two copies the recipe needs.
            Me.Collection.Add(new ServerStub.OwnedCard { Id = 99001, CharacterId = 101, Level = 1 }); // a second Wisp
            // One second of crafting lets the done push arrive within the wait below.
            Game.Server.State.ProgressionSeed["workshop"]["craftSeconds"] = 1L;
        }
        Game.Call("HomeView.OnCauldron");
        Assert.True(Game.Until(() => Game.Shows("Golden Aura") && Pool() == "Wisp, Rivet, Dockhand Lou" && Game.Shows("Craftable only : No")), Pool());
        Game.Call("CauldronView.OnNextStyle");
        Assert.True(Game.Until(() => Game.Shows("Sapphire Deep Blue") && Pool() == "Moira, Anvil, Marina"), Pool());
        Game.Call("CauldronView.OnPreviousStyle");
        Assert.True(Game.Until(() => Game.Shows("Golden Aura") && Pool() == "Wisp, Rivet, Dockhand Lou"), Pool());
        Game.Call("CauldronView.OnCraftableOnly"); // only Wisp has the two copies the recipe takes
        Assert.True(Game.Until(() => Game.Shows("Craftable only : Yes") && Pool() == "Wisp"), Pool());

        var wisp = Active<CauldronCardHandlerPrefab>().First(c => c.CardInCollection?.Card.Name == "Wisp");
        Assert.True(Game.Until(() => wisp.SpawnedCard != null));
        wisp.SpawnedCard.OnClick();
        // Each of the two slots is filled with the first line offered for it.
        for (int slot = 0; slot < 2; slot++)
        {
            Game.Call("CauldronView.OnClickOnSlot " + slot);
            Assert.True(Game.Until(() => Active<CraftCardLinePrefab>().Length > 0), Game.Screen);
            Active<CraftCardLinePrefab>()[0].OnClick();
        }
        Assert.True(Field<UnityEngine.UI.Button>(CauldronView.Instance, "craftBtn").interactable);
        long valleno = Me.Valleno;
        Game.Call("CauldronView.OnCraft");
        Assert.True(Game.Until(() => Game.Shows("Touch to claim!")), Game.Screen); // pushed when done (socket 52)
        Assert.Equal(valleno - 100 + 200 + 100, Me.Valleno); // the cost, then the missions "Apprentice crafter" and "First mission" done
        // Both Wisp copies are used up by the craft.
        Assert.Equal(0, Me.Collection.Count(o => o.CharacterId == 101));

        Game.Call("CauldronView.OnClaim");
        Assert.True(Game.Until(() => InfoCardView.Instance.isActiveAndEnabled && Game.Shows((string)Game.Server.State.Character(101)["name"]), 20), Game.Screen); // the crafted card revealed, then its infos
        Assert.Single(Me.Collection, o => o.CharacterId == 101 && o.State == "p");
        // Claiming clears the craft in progress.
        Assert.Null(Me.Progression.Craft);
    }
}
