/*
 * Drives the Rift mode end to end against the in-process server stub: each fact starts a new
 * player, opens the Rift home, then walks a run step by step by calling UI handlers through
 * Game.Call or clicking scene prefabs. Checks look at three places together: the screen text, the
 * client's RiftMng state and the run JSON the stub stores for the player. The static properties
 * are re-read on every access, so Run and Step always show the latest objects. Tests write into
 * Run (lives, stage number, win rates) to force a branch such as a KO or a later stage before the
 * next request. Game.Until polls a condition, and Game.Screen is passed as the failure message so
 * a timeout shows what was on screen.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

// The Rift (area 7): Rift home and skills, runs, picks and perks, fights, map, objectives, end of run.
public class RiftTests
{
    /// <summary>
    /// Looks up the stub's record by the client's current player ID, so reads and writes here act
    /// on the server side of the same account the client is logged in as.
    /// </summary>
    static ServerStub.ServerPlayer Me => Game.Server.State.Players[PlayerMng.Instance.Player.ID];
    /// <summary>
    /// The stub's JSON for the ongoing run; it becomes null once a run ends, which the end-of-run
    /// and forfeit tests assert, and writing into it changes what the stub answers to the next
    /// request.
    /// </summary>
    static JsonObject Run => Me.Rift;
    /// <summary>
    /// Read from the client's current rift, so it needs CurrentRift to be set; the Until helper
    /// checks that before comparing the step.
    /// </summary>
    static RiftConfig.STEP Step => RiftMng.Instance.CurrentRift.Step;
    static RiftCardPrefab Hand(int i) => RiftScene.Instance.GetPlayerCardByPosition(i);
    /// <summary>
    /// Only cards flagged Pickable are returned, which keeps the hand out of the result; a test
    /// that takes Picks[1] reads the card's name before clicking, because the click moves it.
    /// </summary>
    static RiftCardPrefab[] Picks => UnityEngine.Object.FindObjectsOfType<RiftCardPrefab>().Where(c => c.Card != null && c.Card.Pickable).ToArray();
    static RiftPerkPrefab[] Perks => UnityEngine.Object.FindObjectsOfType<RiftPerkPrefab>().Where(p => p.Perk != null).ToArray();
    /// <summary>
    /// Keeps only path prefabs whose click handler is set, so the result holds just the stations
    /// that can be chosen; Single on it fails if a stage type appears zero or several times.
    /// </summary>
    static RiftPathPrefab[] Stations => UnityEngine.Object.FindObjectsOfType<RiftPathPrefab>().Where(p => p.OnStageClicked != null).ToArray();
    /// <summary>
    /// First throws when no skill prefab with that ID is in the scene, which makes a missing skill
    /// fail the test at once.
    /// </summary>
    static RiftSkillPrefab Skill(int id) => UnityEngine.Object.FindObjectsOfType<RiftSkillPrefab>().First(s => s.SkillID == id);
    /// <summary>
    /// Counts exact matches in the stub's request log, which keeps every call made since the player
    /// was created, so expected counts include the calls made by the helpers.
    /// </summary>
    static int Calls(string name) => Game.Server.Log.Count(c => c == name);
    /// <summary>
    /// Reads a private instance field by reflection, casts it to GameObject and checks
    /// activeInHierarchy; renaming or retyping that field in the UI class makes the cast or the
    /// lookup throw here.
    /// </summary>
    static bool Active(object o, string field) => ((GameObject)o.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(o)).activeInHierarchy;

    /// <summary>A new player in the Rift home; with skills already unlocked (no tutorial) when given.</summary>
    static void EnterRiftHome(params int[] skills)
    {
        // Every fact starts from a fresh account, so no run, skill or point carries over between
        // tests.
        Game.StartAsNewPlayer();
        // The skills go into the server record before the home opens, so the client receives them
        // with its first player fetch and skips the tutorial run.
        Game.Server.State.RiftPlayer(Me).RiftSkills.AddRange(skills);
        Game.Call("HomeScene.OnRift");
        // "Lives : -" is the home label when no run is ongoing; waiting for it also proves the
        // player data has loaded.
        Assert.True(Game.Until(() => RiftMng.Instance.RiftPlayer != null && Game.Shows("Lives : -")), Game.Screen);
    }

    /// <summary>
    /// The default "Fight" fits runs that open on the play step; the leader-pick and tutorial tests
    /// pass the text their first screen shows instead.
    /// </summary>
    static void Play(string shows = "Fight")
    {
        Game.Call("RiftView.OnPlay");
        Assert.True(Game.Until(() => Game.Scene == "Rift" && RiftScene.Instance != null && Game.Shows(shows)), Game.Screen);
    }

    static void Until(RiftConfig.STEP step, string shows)
    {
        // Step and text are checked together, and the step is put in front of the screen dump so a
        // timeout says which step was awaited.
        Assert.True(Game.Until(() => RiftMng.Instance.CurrentRift != null && Step == step && Game.Shows(shows)), step + ": " + Game.Screen);
        // Callers that click Picks, Perks or Stations right after this depend on this pause, since
        // those lookups only find prefabs already spawned.
        Game.Run(2); // cards, perks and stations come in
    }

    /// <summary>
    /// Each call advances the tutorial by one line; the short run between calls lets the next line
    /// appear before the next click.
    /// </summary>
    static void Talk(int times) { for (int i = 0; i < times; i++) { Game.Call("RiftTutorialUI.OnTalkButton"); Game.Run(0.1f); } }

    /// <summary>Fights until the opponent is KO (the server's opponent is left one life) and the map shows.</summary>
    static void WinStation()
    {
        // With the opponent left at one life, the stub's next fight ends in a KO and moves the run
        // to the map step.
        Run["ai_lives"] = 1;
        Game.Call("RiftScene.OnFightButton");
        // The skills experience line only appears on the map after a KO, so it marks the end of
        // the station.
        Until(RiftConfig.STEP.MAP, "skills experience points");
    }

    [Fact]
    public void RiftHomeShowsTheRunTheSkillTreeAndTheRanking()
    {
        // No skills are given, so this is the state of a player who has not unlocked anything.
        EnterRiftHome();
        Assert.True(Game.Shows("Draw left : - <size=28>cards</size>"));
        Assert.True(Game.Shows("Next point : 0 <size=28>/ 100</size> xp"), Game.Screen);
        Assert.True(Skill(1).Skill != null && !Skill(1).IsUnlocked);
        // The expected IDs follow the order of the scene's skill prefabs that have a skill
        // attached; they are not sorted.
        Assert.Equal(new[] { 1, 2, 10, 3, 5, 4, 24, 30, 31 }, UnityEngine.Object.FindObjectsOfType<RiftSkillPrefab>().Where(s => s.Skill != null).Select(s => s.SkillID));
        // Entering the home must fetch the rift data and the player once each; a second entry in
        // the log would mean a repeated request.
        Assert.Equal(1, Calls("therift.get"));
        Assert.Equal(1, Calls("therift.player"));

        Game.Call("RiftView.OnRanking");
        Assert.True(Game.Until(() => Game.Shows("Kate") && Game.Shows("Qubik")), Game.Screen);
        Assert.True(Game.Shows("12 <size=32><color=#999999>pts</size>"));
        // A new player has no rank yet, so the label shows "-".
        Assert.True(Game.Shows("Your rank : <color=#F2A704>-</color>"), Game.Screen);
    }

    [Fact]
    public void UnlockingAndResettingSkillsUpdatesPointsAndTree()
    {
        EnterRiftHome();
        // Opens the popup of skill 1; its title and the Unlock button are checked before the
        // unlock request is sent.
        Skill(1).OnClick();
        Assert.True(Game.Shows("Rift Map") && Game.Shows("Unlock"), Game.Screen);
        Game.Call("SkillPopupView.OnUnlock");
        Assert.True(Game.Until(() => Skill(1).IsUnlocked), Game.Screen);
        Assert.Equal(new[] { 1 }, Me.RiftSkills);
        // The new player starts with two points: unlocking skill 1 leaves 1, and unlocking skill 2
        // below leaves 0.
        Assert.Equal(1, Me.RiftSkillPoints);
        Skill(2).OnClick();
        Game.Call("SkillPopupView.OnUnlock");
        Assert.True(Game.Until(() => Skill(2).IsUnlocked));
        Assert.Equal(0, Me.RiftSkillPoints);

        long valleno = Me.Valleno;
        Game.Call("RiftView.OnResetSkillsClick");
        Assert.True(Game.Shows("Reset your skills for 150 valleno?"), Game.Screen);
        Game.Call("GenericPopupView.OnYes");
        // The reset takes effect on the tree only after the server answers, hence the wait before
        // checking the record.
        Assert.True(Game.Until(() => !Skill(1).IsUnlocked && !Skill(2).IsUnlocked), Game.Screen);
        Assert.Empty(Me.RiftSkills);
        // Both spent points come back (0 to 2), and 150 valleno are taken, matching the price in
        // the confirmation text.
        Assert.Equal(2, Me.RiftSkillPoints);
        Assert.Equal(valleno - 150, Me.Valleno);
    }

    [Fact]
    public void StartingARunEntersTheRiftAndComingBackResumesIt()
    {
        // Skill 1 unlocked means the run is not a tutorial and opens directly on the play step.
        EnterRiftHome(1);
        Play();
        Assert.Equal(RiftConfig.STEP.PLAY, Step);
        // 30/30 is the player's lives and 20/20 the opponent's at the start of a run.
        Assert.True(Game.Shows("place your cards and fight") && Game.Shows("30<size=22>/30</size>") && Game.Shows("20<size=22>/20</size>"), Game.Screen);
        Assert.True(Game.Shows("Sunny day, starry night, chill here"), Game.Screen);
        Assert.Equal(7, RiftScene.Instance.GetPlayerCards().Length);
        // The run ID is kept to prove the same run is resumed after going home.
        int id = (int)Run["id"];

        Game.Call("RiftScene.OnBackToHome");
        Game.Call("ExitRiftPopupView.OnHome");
        Assert.True(Game.Until(() => Game.Scene == "Home"));
        Game.Call("HomeScene.OnRift");
        // Back in the home, the lives label shows the ongoing run instead of "-".
        Assert.True(Game.Until(() => Game.Shows("Lives : 30")), Game.Screen);
        Play();
        // Resuming must not start a second run: the start request appears once and the client's
        // rift keeps the first ID.
        Assert.Equal(1, Calls("therift.start"));
        Assert.Equal(id, RiftMng.Instance.CurrentRift.ID);
    }

    [Fact]
    public void PicksLeadersCardsAndPerksAndSwitchesCards()
    {
        // With skill 4 also unlocked, the run opens on a leader pick instead of the play step.
        EnterRiftHome(1, 4);
        Play("Pick a leader or skip");
        Assert.Equal(RiftConfig.STEP.PICK_LEADER, Step);
        Game.Run(2);
        Assert.True(Game.Shows("Vholt"), Game.Screen);
        // A pick takes two clicks: first the offered card, then the hand slot it replaces; here
        // slot 0 receives the leader.
        RiftScene.Instance.OnCardClicked(Picks.Single(p => p.Card.Name == "Vholt"));
        RiftScene.Instance.OnCardClicked(Hand(0));
        Until(RiftConfig.STEP.PLAY, "place your cards and fight");
        Assert.Equal("Vholt", (string)Run["player_hand"][0]["name"]);
        // The stub sets the run's global leader ability from the chosen leader, checked as ability
        // 490.
        Assert.Equal(490, (int)Run["player_global_leader_ability"]["id"]);
        Assert.True(Hand(0).Card.IsLeader);

        Game.Call("RiftScene.OnFightButton");
        Until(RiftConfig.STEP.PICK, "Pick a card or skip");
        // Any offered card will do; its name is saved now because the click moves the prefab into
        // the hand.
        var pick = Picks[1];
        string picked = pick.Card.Name;
        RiftScene.Instance.OnCardClicked(pick);
        RiftScene.Instance.OnCardClicked(Hand(2));
        Until(RiftConfig.STEP.PERKS, "Pick a perk");
        Assert.Equal(picked, (string)Run["player_hand"][2]["name"]);
        Assert.Equal(picked, Hand(2).Card.Name);
        // Each pick lowers the server's remaining pick count; after this one it reads 9.
        Assert.Equal(9, (int)Run["nb_picks_left"]);

        // Perk 2 raises the level of the card clicked next by one, on the server and in the shown
        // hand.
        var stars = Perks.Single(p => p.Perk.ID == 2);
        int level = Hand(1).Card.Level;
        RiftScene.Instance.OnPerkClicked(stars);
        RiftScene.Instance.OnCardClicked(Hand(1));
        Until(RiftConfig.STEP.PLAY, "place your cards and fight");
        Assert.Equal(level + 1, (int)Run["player_hand"][1]["level"]);
        Assert.Equal(level + 1, Hand(1).Card.Level);
        // Taking a perk also records one for the opponent in the run.
        Assert.NotNull(Run["last_ai_perk"]["id"]);

        string first = Hand(3).Card.Name, second = Hand(4).Card.Name;
        // On the play step, clicking two hand cards swaps them; the check waits for both slots to
        // change and for the server hand to match.
        RiftScene.Instance.OnCardClicked(Hand(3));
        RiftScene.Instance.OnCardClicked(Hand(4));
        Assert.True(Game.Until(() => Hand(3).Card.Name == second && Hand(4).Card.Name == first), Game.Screen);
        Assert.Equal(second, (string)Run["player_hand"][3]["name"]);

        Run["stage"]["nb"] = 4; // further on: the next stations are a Ghostown stage or an Oculus sanctuary
        WinStation();
        // Single fails unless exactly one offered station is an Oculus sanctuary, which stage 4 is
        // set up to give.
        Stations.Single(s => s.Path.Stage.GetStageType() == RiftConfig.STAGE.OCULUS).OnClick();
        Until(RiftConfig.STEP.PICK_OCULUS, "Pick an Oculus or skip");
        RiftScene.Instance.OnCardClicked(Picks.Single(p => p.Card.IsOculus));
        // The Oculus goes into slot 6, the last of the seven hand slots.
        RiftScene.Instance.OnCardClicked(Hand(6));
        Until(RiftConfig.STEP.MAP, "Oculus sanctuary");
        Assert.Equal("Oculus of Dawn", (string)Run["player_hand"][6]["name"]);
        Assert.True(Hand(6).Card.IsOculus);
    }

    [Fact]
    public void FightingShowsTheDuelsDamagesAndKo()
    {
        EnterRiftHome(1);
        Play();
        Game.Run(2);
        // Winrates holds one rate per hand slot; the first is shown on screen followed by a bold
        // tag.
        var rates = RiftMng.Instance.CurrentRift.Winrates.ToList();
        Assert.Contains(rates[0] + "<b>", Game.Screen);
        Game.Call("RiftScene.OnFightButton");
        // Waits for the won icon on all seven duel rows, so every duel of this fight is a win.
        Assert.True(Game.Until(() => UnityEngine.Object.FindObjectsOfType<MiddleWinratePrefab>().Count(w => Active(w, "wonIcon")) == 7), Game.Screen);
        // The opponent drops from 20 to 6 lives, which is the 14 damage shown.
        Assert.True(Game.Until(() => Game.Shows("WIN 14")), Game.Screen);
        Until(RiftConfig.STEP.PICK, "Pick a card or skip");
        // The run stays alive after this fight, so the next step is a pick, not the map.
        Assert.True(Game.Shows("6<size=22>/20</size>"), Game.Screen);
        Assert.Equal(6, (int)Run["ai_lives"]);
        Assert.Equal(1, (int)Run["victories"]);

        Game.Call("RiftScene.OnFightButton"); // skip the pick
        Until(RiftConfig.STEP.PERKS, "Pick a perk");
        // A perk that is not targetable applies with one click; no hand card is chosen.
        RiftScene.Instance.OnPerkClicked(Perks.First(p => !p.Perk.Targetable));
        Until(RiftConfig.STEP.PLAY, "place your cards and fight");
        Game.Call("RiftScene.OnFightButton");
        // The second fight starts at 6 lives, so the damage brings the opponent to 0 and the KO
        // border shows.
        Assert.True(Game.Until(() => Active(RiftScene.Instance, "fightKoBorderImg")), Game.Screen); // KO
        Until(RiftConfig.STEP.MAP, "+60 skills experience points");
        Assert.Equal(0, (int)Run["ai_lives"]);
        // The 60 xp shown on the map are written to the player's record.
        Assert.Equal(60, Me.RiftXp);
    }

    [Fact]
    public void RestShieldAndTrainingStationsEndWithTheMap()
    {
        EnterRiftHome(1);
        Play();
        WinStation();
        // Setting lives to 22 makes the firecamp heal 8 to reach the maximum of 30, the number the
        // text must show.
        Run["player_lives"] = 22;
        Stations.Single(s => s.Path.Stage.GetStageType() == RiftConfig.STAGE.FIRECAMP).OnClick();
        Until(RiftConfig.STEP.REST, "You have been healed of <color=#00FFED>8</color> HP");
        Assert.Equal(30, (int)Run["player_lives"]);
        Game.Call("RiftScene.OnFightButton");
        // The fight button also closes a station screen and returns to the map; the awaited text
        // names the next station offered.
        Until(RiftConfig.STEP.MAP, "Shield factory");

        Stations.Single(s => s.Path.Stage.GetStageType() == RiftConfig.STAGE.SHIELD_FACTORY).OnClick();
        Until(RiftConfig.STEP.SHIELD, "You got <color=#00FFED>5</color> shield points");
        Assert.Equal(5, (int)Run["player_shield"]);
        Game.Call("RiftScene.OnFightButton");
        Until(RiftConfig.STEP.MAP, "Training room");

        int power = (int)Run["player_hand"][0]["power"];
        Stations.Single(s => s.Path.Stage.GetStageType() == RiftConfig.STAGE.TRAINING).OnClick();
        // The training station adds 5 power to the hand cards; slot 0 is compared on server and
        // client after returning to the map.
        Until(RiftConfig.STEP.TRAINING, "Your characters got <color=#00FFED>5</color> power");
        Game.Call("RiftScene.OnFightButton");
        Until(RiftConfig.STEP.MAP, "Oculus sanctuary");
        Assert.Equal(power + 5, (int)Run["player_hand"][0]["power"]);
        Assert.Equal(power + 5, Hand(0).Card.Power);
        // The filtered log must equal this sequence exactly, so each station request was sent once
        // and in this order.
        Assert.Equal(new[] { "therift.pause", "therift.shield", "therift.train" }, Game.Server.Log.Where(c => c == "therift.pause" || c == "therift.shield" || c == "therift.train"));
    }

    [Fact]
    public void TheMapOffersTheNextStationsWithTheirWeather()
    {
        EnterRiftHome(1);
        Play();
        WinStation();
        Assert.True(Game.Shows("<color=red>CLEAR WEATHER</color><br>Nice visibility"), Game.Screen);
        // After the first win the map offers exactly a normal stage and a firecamp, in this order.
        Assert.Equal(new[] { RiftConfig.STAGE.NORMAL, RiftConfig.STAGE.FIRECAMP }, Stations.Select(s => s.Path.Stage.GetStageType()));
        var windy = Stations.First(s => s.Path.Stage.GetWeather() == RiftConfig.WEATHER.WIND);
        windy.OnClick();
        Until(RiftConfig.STEP.PLAY, "place your cards and fight");
        // Choosing a station advances the stage number from 1 to 2 on the server.
        Assert.Equal(2, (int)Run["stage"]["nb"]);
        // The stage's weather is shown with its effect on the new fight's screen.
        Assert.True(Game.Shows("WIND ALERT</color> +5% Winrates"), Game.Screen);
        Assert.True(Game.Shows("24<size=22>/24</size>"), Game.Screen);
    }

    [Fact]
    public void ObjectivesTrackFinishedPathsAndTheFoundPathBanner()
    {
        // Skill 3 is given without skill 5, so the objectives stay locked at first.
        EnterRiftHome(1, 3);
        Play();
        WinStation();
        Game.Call("RiftMapUI.OnObjectives");
        Assert.True(Game.Shows("Unlock the \"Explorers league\" skill first"), Game.Screen);
        Game.Call("GenericPopupView.OnBack");

        Stations.First(s => s.Path.Stage.GetWeather() == RiftConfig.WEATHER.WIND).OnClick();
        Until(RiftConfig.STEP.PLAY, "place your cards and fight");
        WinStation();
        // The second win finishes the path, which the server records as achievement 1 and the
        // client flags with a notification.
        Assert.Equal(new[] { 1 }, Me.RiftAchievements);
        Assert.Contains(1, RiftObjectivesView.Instance.NotificationObjectivesIDs);
        // The skill is added to both the server record and the client's list, so both sides agree
        // without a new fetch.
        Me.RiftSkills.Add(5);
        RiftMng.Instance.RiftPlayer.UnlockedSkillsIDs.Add(5);
        Game.Call("RiftMapUI.OnObjectives");
        Assert.True(Game.Until(() => Game.Shows("Explore the path \"Ghostown alley\" : 1/1") && Game.Shows("Explore the path \"Docks detour\" : 0/1")), Game.Screen);
        foreach (var a in UnityEngine.Object.FindObjectsOfType<RiftAchievementInListPrefab>().Where(a => a.transform.parent.name == "objectivesLayout"))
            a.OnClick(); // the one with its notification on shows it
        Assert.True(Game.Until(() => Game.Shows("Congratulations! You finished this path for the first time!")), Game.Screen);

        // The pushed message is a numeric code, the player's name in base64 and a number,
        // separated by colons; the banner then shows that name.
        Game.Server.PushToPlayer(Me.Id, "34:" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("Kate")) + ":2");
        Assert.True(Game.Until(() => Game.Shows("Kate found a Uncommon path!")), Game.Screen);
    }

    [Fact]
    public void TheTutorialLinesAdvanceAndGateTheActions()
    {
        EnterRiftHome();
        Play();
        // No skills were given, so the stub starts a tutorial run.
        Assert.True(Run["is_tutorial"].GetValue<bool>());
        Assert.True(Game.Shows("Welcome to The Rift, fighter!"), Game.Screen);
        Talk(1);
        Assert.True(Game.Shows("Each card has a certain amount of Power."), Game.Screen);
        Game.Call("RiftScene.OnFightButton"); // not yet: the tutorial asks to talk, then to switch
        Game.Run(1);
        // The fight button was ignored: no play request reached the server.
        Assert.Equal(0, Calls("therift.play"));
        // One line plus eight more, nine talks in all, bring the tutorial to the switch it asks
        // for; the other tutorial test uses Talk(9) the same way.
        Talk(8);
        RiftScene.Instance.OnCardClicked(Hand(0));
        RiftScene.Instance.OnCardClicked(Hand(1));
        // The swap is sent as a single switch request before the tutorial allows a fight.
        Assert.True(Game.Until(() => Calls("therift.switch") == 1));
        Game.Run(1);
        Game.Call("RiftScene.OnFightButton");
        Until(RiftConfig.STEP.PICK, "Congratulations, you won! Now, you can add a new card to your team.");
        Game.Call("RiftScene.OnFightButton"); // skipping the first draw is not allowed in the tutorial
        Game.Run(1);
        // The server's step is stored as a number and compared as the enum; it stays on the pick
        // step.
        Assert.Equal(RiftConfig.STEP.PICK, (RiftConfig.STEP)(int)Run["step"]);
    }

    [Fact]
    public void ATutorialRunLeftAtItsFirstKoResumesAtItsEnd()
    {
        EnterRiftHome();
        Play();
        Talk(9);
        RiftScene.Instance.OnCardClicked(Hand(0));
        RiftScene.Instance.OnCardClicked(Hand(1));
        Assert.True(Game.Until(() => Calls("therift.switch") == 1));
        Game.Run(1);
        // One opponent life makes the first fight a KO, which the server records as the game-over
        // step.
        Run["ai_lives"] = 1;
        Game.Call("RiftScene.OnFightButton");
        Assert.True(Game.Until(() => (int)Run["step"] == (int)RiftConfig.STEP.GAMEOVER), Game.Screen);
        Game.Start(keepSession: true); // quit during the KO
        Assert.True(Game.Until(() => Game.Scene == "Home"), Game.Screen);
        Game.Call("HomeScene.OnRift");
        Assert.True(Game.Until(() => Game.Shows("Lives : 30")), Game.Screen);
        // The resumed run opens on the tutorial's closing line instead of replaying the KO.
        Play("Awesome! Now you've defeated them, we can move on.");
        Talk(2);
        // Two more talks finish the tutorial run: the end request is sent once and the server
        // drops the run.
        Assert.True(Game.Until(() => Calls("therift.end") == 1 && Run == null), Game.Screen);
        Game.Call("ResultInRiftUI.OnBackToMenu");
        // "Lives : -" again shows that no run is ongoing.
        Assert.True(Game.Until(() => Game.Scene == "Home" && Game.Shows("Lives : -")), Game.Screen);
    }

    [Fact]
    public void LeavingGoesHomeAndForfeitingEndsTheRun()
    {
        EnterRiftHome(1);
        Play();
        Game.Call("RiftScene.OnBackToHome");
        // Leaving the Rift first opens the exit popup; the run is not touched until a choice is
        // made there.
        Assert.True(ExitRiftPopupView.Instance.isActiveAndEnabled);
        Game.Call("ExitRiftPopupView.OnHome");
        Assert.True(Game.Until(() => Game.Scene == "Home"));
        // Going home keeps the run on the server.
        Assert.NotNull(Run);

        Game.Call("HomeScene.OnRift");
        Assert.True(Game.Until(() => Game.Shows("Lives : 30")), Game.Screen);
        Game.Call("RiftView.OnResetSkillsClick");
        // A skill reset is refused while a run is ongoing, before any payment.
        Assert.True(Game.Shows("You can't reset your skills while you have an ongoing rift run"), Game.Screen);
        Game.Call("GenericPopupView.OnBack");
        Play();
        Game.Call("RiftScene.OnBackToHome");
        Game.Call("ExitRiftPopupView.OnForfeit");
        Assert.True(Game.Shows("Are you sure you want to forfeit your current run?"), Game.Screen);
        Game.Call("GenericPopupView.OnYes");
        // Forfeiting sends the quit and end requests once each, and the server drops the run.
        Assert.True(Game.Until(() => Calls("therift.quit") == 1 && Calls("therift.end") == 1), Game.Screen);
        Assert.Null(Run);
    }

    [Fact]
    public void TheEndOfRunShowsRewardsAndFiguresAndCanBeShared()
    {
        EnterRiftHome(1);
        Play();
        long valleno = Me.Valleno;
        // One life and a rate of 10 on every one of the seven slots make the next fight end the
        // run.
        Run["player_lives"] = 1;
        Run["win_rates"] = new JsonArray(10, 10, 10, 10, 10, 10, 10);
        Game.Call("RiftScene.OnFightButton");
        Assert.True(Game.Until(() => Calls("therift.end") == 1 && Game.Shows("x20")), Game.Screen);
        // The result screen shows the rewards and the final figures, here 0 of 30 lives left.
        Assert.True(Game.Shows("x10") && Game.Shows("<color=white>x</color><size=48>1</size>") && Game.Shows("<color=white>0/</color><size=48>30</size>"), Game.Screen);
        Assert.Null(Run);
        // The end of run gives 10 valleno, and the player's best becomes 1.
        Assert.Equal(valleno + 10, Me.Valleno);
        Assert.Equal(1, Me.RiftBest);

        Game.Call("ResultInRiftUI.OnShareToSpot");
        Assert.True(Game.Until(() => Game.Shows("Shared !")), Game.Screen);
        // Sharing counts once on the player's record.
        Assert.Equal(1, Me.RiftShares);
        Game.Call("ResultInRiftUI.OnBackToMenu");
        Assert.True(Game.Until(() => Game.Scene == "Home" && Game.Shows("Lives : -")), Game.Screen);
    }

    [Fact]
    public void ASkillNotUnlockableYetKeepsItsButtonOff()
    {
        EnterRiftHome();
        // Skill 2 cannot be unlocked yet for a new player, so its popup opens with the unlock
        // button off.
        Skill(2).OnClick();
        Assert.True(Game.Shows("Reinforcements I"), Game.Screen);
        Assert.False(SkillPopupView.Instance.GetComponentsInChildren<UnityEngine.UI.Button>(true).First().interactable);
        Game.Call("SkillPopupView.OnUnlock");
        Game.Run(1);
        // Calling the handler anyway sends no unlock request.
        Assert.Equal(0, Calls("therift.unlockSkill"));
        Assert.Empty(Me.RiftSkills);

        Me.RiftSkillPoints = 0; // spent meanwhile: the server refuses and the popup says why
        Skill(1).OnClick();
        Game.Call("SkillPopupView.OnUnlock");
        // The refusal text comes from the server's answer, and no skill is added.
        Assert.True(Game.Until(() => Game.Shows("You don't have enough skill points to unlock this skill")), Game.Screen);
        Assert.Empty(Me.RiftSkills);
    }

    [Fact]
    public void ServerRefusalsLeaveTheRunAsItWas()
    {
        EnterRiftHome(1);
        Play();
        Game.Call("RiftScene.OnFightButton");
        Until(RiftConfig.STEP.PICK, "Pick a card or skip");
        Game.Call("RiftScene.OnFightButton");
        Until(RiftConfig.STEP.PERKS, "Pick a perk");
        // The card's max level is read from the server hand so the stored level can be set to it.
        int level = (int)Run["player_hand"][0]["max_level"];
        Run["player_hand"][0]["level"] = level; // meanwhile at its top level on the server: the stars perk is refused
        var stars = Perks.Single(p => p.Perk.ID == 2);
        RiftScene.Instance.OnPerkClicked(stars);
        RiftScene.Instance.OnCardClicked(Hand(0));
        Assert.True(Game.Until(() => Game.Shows("This card can't evolve anymore")), Game.Screen);
        // After the refusal the run stays on the perk step and the error is shown.
        Assert.Equal(RiftConfig.STEP.PERKS, Step);
        RiftScene.Instance.OnPerkClicked(Perks.First(p => !p.Perk.Targetable)); // not blocked after the refusal
        Until(RiftConfig.STEP.PLAY, "place your cards and fight");
    }
}
