/*
 * Drives the running game through settings, sound, help, bug reports, selectors and shared
 * effects, and checks both the text on screen (Game.Shows, Game.Screen) and the server's recorded
 * state. Most tests start from Game.StartAsNewPlayer and reach the settings popup through
 * OpenSettings. OpenSettings waits for Home's settings buttons, calls their handler by name and
 * finds the SettingsView under PopupsMng. Part and Source find named child components, inactive
 * ones included, so a test can press a toggle or read an AudioSource as the scene wires them.
 * Saved settings are checked by running the frame loop past the save interval and restarting with
 * the session kept.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Settings, sound, help, bug report and shared visuals (area 11), from the start against the server stand-in.
public class SettingsTests
{
    // The settings popup that Home's settings button opens (PopupsMng's).
    static SettingsView OpenSettings()
    {
        // Game.Until polls the condition while the game runs. Asserting its result makes a timeout
        // fail the test here, not later with an unrelated null.
        Assert.True(Game.Until(() => SettingsButtonsView.Instance.isActiveAndEnabled)); // shown a second after Home
        // Game.Call invokes the handler by name and returns "ok" when it ran, so a failed
        // invocation stops the test at this step.
        Assert.Equal("ok", Game.Call("SettingsButtonsView.OnSettings"));
        // The view is looked up under PopupsMng rather than created, so the test works on the same
        // popup instance the button showed.
        return PopupsMng.Instance.GetComponentInChildren<SettingsView>();
    }

    /// <summary>
    /// Searches every child component of type T, inactive ones too (the true argument), and returns
    /// the first whose GameObject name matches. First throws when none matches, which fails the
    /// test at the lookup.
    /// </summary>
    static T Part<T>(Component view, string field) where T : Component =>
        view.GetComponentsInChildren<T>(true).First(c => c.name == field);

    /// <summary>
    /// Each SoundMng channel is a named child AudioSource, such as "musicsSource" or "sfxSource",
    /// so clips and volumes are read straight from the source that plays them.
    /// </summary>
    static AudioSource Source(string field) => Part<AudioSource>(SoundMng.Instance, field);

    [Fact]
    public void SettingsAreSavedAppliedAndKeptAtTheNextStart()
    {
        Game.StartAsNewPlayer();
        var player = Game.Server.State.Players[PlayerMng.Instance.Player.ID];
        var view = OpenSettings();
        Assert.True(Game.Shows("Version " + GameConfig.GAME_VERSION), Game.Screen);
        Assert.True(Game.Shows("English") && Game.Shows("50%"), Game.Screen);

        // Index 1 of the language list leads to the "fr" locale on the server's player record, and
        // after the restart the popup shows "Français".
        view.OnLanguagesChanged(1);
        Assert.True(Game.Until(() => player.Locale == "fr"));
        // FPS option 0 sets a target of 30 frames per second, checked at once and again after the
        // restart.
        view.OnFPSChanged(0);
        Assert.Equal(30, Application.targetFrameRate);
        Part<AcuteToggle>(view, "enableKOToggle").OnToggle(); // the toggle's event calls OnEnableKOChanged
        // Setting the slider's value fires its change event as a drag would. A value of 20 reads
        // as "20%" and becomes an AudioSource volume of 0.2.
        Part<Slider>(view, "musicVolumeSlider").value = 20; // its event calls OnMusicVolumeSliderChanged
        Assert.True(Game.Shows("20%"), Game.Screen);
        // A track is started before the volume is read, so the check covers the volume applied to
        // newly played music, not just the label.
        SoundMng.Instance.PlayMusic("music_rooms", false);
        Assert.Equal(0.2f, Source("musicsSource").volume, 3);

        Game.Run(1.5f); // the save is written once a second
        // keepSession restarts the game on its saved files, so everything after this line reads
        // back what the first half wrote.
        Game.Start(keepSession: true);
        Assert.True(Game.Until(() => Game.Scene == "Home" && Game.Shows(player.Name)), Game.Screen);
        Assert.Equal(30, Application.targetFrameRate);
        SoundMng.Instance.PlayMusic("music_workshop", false);
        Assert.Equal(0.2f, Source("musicsSource").volume, 3);
        // The single toggle press left KO animations off, and that value came back after the
        // restart.
        Assert.False(SettingsMng.Instance.CurrentEnableKOAnimations);
        OpenSettings();
        Assert.True(Game.Shows("Français") && Game.Shows("20%"), Game.Screen);
    }

    [Fact]
    public void SettingsOpenInTheFirstFight()
    {
        Game.Start();
        // The new player is created by hand rather than through StartAsNewPlayer, so the test can
        // stop in the first fight, before any deck exists.
        Assert.True(Game.Until(() => LoginScene.Instance != null && LoginScene.Instance.isActiveAndEnabled && Game.Scene == "Login"));
        Game.Call("LoginScene.OnNewPlayer");
        Assert.True(Game.Until(() => Game.Scene == "Fight" && Game.Shows("To play, you must have a deck")), Game.Screen);
        // The settings button must also work in the Fight scene, not only in Home.
        Assert.True(OpenSettings().isActiveAndEnabled && Game.Shows("Version " + GameConfig.GAME_VERSION), Game.Screen);
    }

    [Fact]
    public void SettingsPopupActions()
    {
        Game.StartAsNewPlayer();
        var view = OpenSettings();
        Assert.False(Part<Transform>(view, "forfeitButton").gameObject.activeSelf); // no fight going on
        Assert.False(Part<Transform>(view, "forfeitRiftButton").gameObject.activeSelf);

        // Each web link is checked on the last entry of Application.OpenedURLs. The support page
        // also carries the session's oauth_token in its query.
        view.OnSupport();
        Assert.Contains("/game/rules/", Application.OpenedURLs.Last());
        Assert.Contains("oauth_token=", Application.OpenedURLs.Last());
        view.OnPrivacyPolicy();
        Assert.Contains("privacy_policy", Application.OpenedURLs.Last());
        view.OnDeleteAccount();
        Assert.EndsWith("#contact-form", Application.OpenedURLs.Last());

        // Back to Home is used while already in Home and must still leave the game on the Home
        // scene.
        view.OnBackToHome();
        Assert.True(Game.Until(() => Game.Scene == "Home"));
        // Closing the game first asks for confirmation. Only OnYes on that popup sets
        // Application.IsQuitting.
        view.OnCloseGame();
        Assert.True(Game.Shows("Do you really want to close the Game?"), Game.Screen);
        GenericPopupView.Instance.OnYes();
        Assert.True(Application.IsQuitting);
    }

    [Fact]
    public void SoundsAndMusicsPlayFromTheSoundDB()
    {
        Game.StartAsNewPlayer();
        // A trailing * picks any clip whose name starts with the prefix, so only the prefix is
        // checked. LastOneShot holds the clip sent as a one-shot.
        SoundMng.Instance.PlaySFX("card_hit_*");
        Assert.StartsWith("card_hit_", Source("sfxSource").LastOneShot.name);
        SoundMng.Instance.PlayAmbience("rift_ambient_default", false);
        Assert.Equal("rift_ambient_default", Source("ambiencesSource").clip.name);
        Assert.True(Source("ambiencesSource").isPlaying);

        Game.Run(4); // Home's views settle (hiding some stops the music)
        SoundMng.Instance.PlayMusic("rift_music_random_*");
        Assert.StartsWith("rift_music_random_", Source("musicsSource").clip.name);
        Assert.True(Source("musicsSource").isPlaying);
        // With these arguments the intro clip plays first and its looping clip follows. The longer
        // wait passed to Until covers the intro's length.
        SoundMng.Instance.PlayMusic("music_home", true, false);
        Assert.Equal("music_home", Source("musicsSource").clip.name);
        Assert.True(Game.Until(() => Source("musicsSource").clip.name == "music_home_loop", 10)); // the intro, then the loop
        Assert.True(Source("musicsSource").loop);
    }

    [Fact]
    public void BugReportSendsTheTypedDescriptionWithTheErrors()
    {
        Game.StartAsNewPlayer();
        // The error is logged before the popup opens, so the report view lists it among the errors
        // it will send.
        Debug.LogError("Card 12 has no picture");
        var view = OpenSettings();
        Assert.True(Part<Transform>(view, "reportBugBtn").gameObject.activeSelf); // the seeded config lets players report bugs
        view.OnReport();
        Assert.True(Game.Shows("Card 12 has no picture"), Game.Screen);

        // The description is typed by setting the input field's text, then SendLog is called as
        // the send button would call it.
        BugReportView.Instance.GetComponentInChildren<TMPro.TMP_InputField>().text = "The shop button does nothing";
        Game.Call("BugReportView.SendLog");
        // The report reaches the server asynchronously, so its count is polled.
        Assert.True(Game.Until(() => Game.Server.State.BugReports.Count == 1));
        var report = Game.Server.State.BugReports[0];
        Assert.Equal(PlayerMng.Instance.Player.ID, report.PlayerId);
        // The report text holds bracketed sections for the description and the version, followed
        // by the captured errors.
        Assert.Contains("[BUG DESCRIPTION]: The shop button does nothing", report.Text);
        Assert.Contains("[VERSION]: " + GameConfig.GAME_VERSION, report.Text);
        Assert.Contains("Card 12 has no picture", report.Text);
        Assert.True(Game.Shows("No errors to send"), Game.Screen); // the errors sent are cleared
    }

    [Fact]
    public void HelpShowsToolTipsFaqAndTutorialLines()
    {
        Game.StartAsNewPlayer();
        // FAQ entry 90 is fetched from the server, so its text only appears after a wait.
        GenericToolTipView.Instance.ShowFAQ(90);
        Assert.True(Game.Until(() => Game.Shows("Players sell their cards on the market")), Game.Screen);
        Assert.True(Game.Shows("The market"));

        // The lines are listed out of order. The tutorial shows them by their first argument, 0
        // before 1, not in list order.
        TutorialView.Instance.StartTutorial(new List<TutorialLine>
        {
            new TutorialLine(1, "Then pick a deck", TutorialConfig.NPC.QUBIK, TutorialConfig.POSITION.BOTTOM_LEFT),
            new TutorialLine(0, "Welcome to Clint City!", TutorialConfig.NPC.KATE),
        });
        Assert.True(Game.Shows("Welcome to Clint City!") && !Game.Shows("Then pick a deck"), Game.Screen);
        // The line given no position shows its speaker's right-hand portrait. The BOTTOM_LEFT line
        // shows the left-hand one.
        Assert.True(Part<Transform>(TutorialView.Instance, "kateNpcRightImg").gameObject.activeSelf);
        Game.Call("TutorialView.OnTutorialLineAction");
        Assert.True(Game.Shows("Then pick a deck") && !Game.Shows("Welcome to Clint City!"), Game.Screen);
        Assert.True(Part<Transform>(TutorialView.Instance, "qubikNpcLeftImg").gameObject.activeSelf);
        // Acting on the last line ends the tutorial and hides its view.
        Game.Call("TutorialView.OnTutorialLineAction");
        Assert.False(TutorialView.Instance.gameObject.activeSelf);
    }

    [Fact]
    public void DebugViewShowsPerformanceWhenSet()
    {
        Game.StartAsNewPlayer();
        Assert.False(DebugView.Instance.gameObject.activeSelf);
        var view = OpenSettings();
        // The toggle shows DebugView at once, but its fps and memory texts fill in on later
        // frames, hence the wait.
        Part<AcuteToggle>(view, "debugViewSettingToggle").OnToggle();
        Assert.True(DebugView.Instance.gameObject.activeSelf);
        Assert.True(Game.Until(() => Game.Screen.Contains(" fps") && Game.Shows("Memory : ")), Game.Screen);
    }

    [Fact]
    public void KeyboardShortcutClosesSettings()
    {
        Game.StartAsNewPlayer();
        var view = OpenSettings();
        var popup = view.gameObject;
        Assert.True(popup.activeSelf);
        // Escape closes the open settings popup. With nothing open, a second Escape opens it
        // again.
        Input.Press(KeyCode.Escape);
        Assert.True(Game.Until(() => !popup.activeSelf));
        Input.Press(KeyCode.Escape);
        Assert.True(Game.Until(() => popup.activeSelf));
    }

    [Fact]
    public void PickOptionsInSelectorsModalsAndToggles()
    {
        Game.StartAsNewPlayer();
        string phone = null;
        PhoneNumberInputView.Instance.Show(p => phone = p, null);
        Game.Call("PhoneNumberInputView.OnSelectCountry");
        var popup = GenericScrollableSelectorPopup.Instance.gameObject;
        Assert.True(popup.activeSelf);
        // Items with empty text are left out, so only real entries are counted. They must match
        // the country table one for one.
        var items = GenericScrollableSelectorPopup.Instance.GetComponentsInChildren<SelectorItemPrefab>().Where(i => i.GetComponentInChildren<TMPro.TMP_Text>().text != "").ToList();
        Assert.Equal(PhoneCountryCodes.PhoneCountries.Count, items.Count);
        // Picking an item puts its prefix into the phone view and closes the selector.
        items.First(i => i.GetComponentInChildren<TMPro.TMP_Text>().text == "France (+33)").OnClick();
        Assert.True(Game.Shows("(+33)"), Game.Screen);
        Assert.True(Game.Until(() => !popup.activeSelf));
        PhoneNumberInputView.Instance.GetComponentInChildren<TMPro.TMP_InputField>().text = "612345678";
        PhoneNumberInputView.Instance.OnOk();
        // The typed digits come back behind the chosen prefix: "+33" followed by "612345678".
        Assert.Equal("+33612345678", phone);

        var view = OpenSettings();
        var languages = Part<ModalUI>(view, "languagesModal");
        // Clicking the modal fills PopupsMng's shared modal popup with the displayed language
        // names, in GameConfig's order.
        languages.OnPointerClick(null);
        var choices = PopupsMng.Instance.GetModalPopup().GetComponentsInChildren<ModalItem>().Where(i => i.Value != "").ToList();
        Assert.Equal(GameConfig.LANGUAGES_SETTINGS_DISPLAYED, choices.Select(i => i.Value));
        choices.First(i => i.Value == "Español").OnPointerClick(null);
        // "Español" is third in that list, so CurrentLanguageIndex becomes 2 and the caption shows
        // the name. The modal closes after the pick.
        Assert.Equal(2, SettingsMng.Instance.CurrentLanguageIndex);
        Assert.Equal("Español", Part<TMPro.TMP_Text>(languages, "captionTxt").text);
        Assert.False(PopupsMng.Instance.GetModalPopup().gameObject.activeSelf);

        var chat = Part<AcuteToggle>(view, "chatNotificationSoundSettingToggle");
        // An AcuteToggle shows its state by which child is active: onButton while IsOn, offButton
        // after a toggle. The setting follows the toggle.
        Assert.True(chat.IsOn && Part<Transform>(chat, "onButton").gameObject.activeSelf);
        chat.OnToggle();
        Assert.True(Part<Transform>(chat, "offButton").gameObject.activeSelf && !Part<Transform>(chat, "onButton").gameObject.activeSelf);
        Assert.False(SettingsMng.Instance.CurrentChatNotifications);
    }

    [Fact]
    public void LevelAndRankUpsAndFadingTextsPlayOnTheFrameLoop()
    {
        Game.StartAsNewPlayer();
        bool levelUp = false, rankUp = false;
        // Each animation calls its callback when it has played through, so the two flags tell when
        // both are done.
        GenericFXsUI.Instance.ShowLevelUpAnim(3, 4, () => levelUp = true);
        GenericFXsUI.Instance.ShowRankUpAnim(1, 0, () => rankUp = true);
        GenericFXsUI.Instance.SpawnFadingText("+250", true, GenericFXsUI.TEXT_COLOR.INCREASE, Vector3.zero, 0.5f);
        Assert.True(Game.Shows("+250"), Game.Screen);
        Assert.True(Game.Until(() => levelUp && rankUp, 15));
        // The fading text must be gone once the level and rank animations have finished.
        Assert.False(Game.Shows("+250")); // the floating text has faded away
    }

    [Fact]
    public void BugReportIsRefusedWithoutDescriptionOrErrors()
    {
        Game.StartAsNewPlayer();
        Debug.LogError("Deck 3 can't be saved");
        OpenSettings().OnReport();
        // The empty description is refused, and the logged error stays listed. Run(1) gives any
        // request time to reach the server before the check that none did.
        Game.Call("BugReportView.SendLog"); // the description left empty
        Assert.True(Game.Shows("Please describe the bug before sending the report"), Game.Screen);
        Game.Run(1);
        Assert.Empty(Game.Server.State.BugReports);
        Assert.True(Game.Shows("Deck 3 can't be saved")); // the errors are kept for the next try

        BugReportView.Instance.GetComponentInChildren<TMPro.TMP_InputField>().text = "Deck not saved";
        Game.Call("BugReportView.SendLog");
        Assert.True(Game.Until(() => Game.Server.State.BugReports.Count == 1));
        // The successful send cleared the errors, so a further send has nothing to report and the
        // server keeps a single report.
        Game.Call("BugReportView.SendLog"); // nothing new to send
        Assert.True(Game.Shows("There is no bug report to send"), Game.Screen);
        Game.Run(1);
        Assert.Single(Game.Server.State.BugReports);
    }

    [Fact]
    public void UnknownFaqQuestionShowsTheServerError()
    {
        Game.StartAsNewPlayer();
        // An id the server doesn't know brings back the server's error text, after which the
        // tooltip hides itself.
        Game.Call("GenericToolTipView.ShowFAQ 12345");
        Assert.True(Game.Until(() => Game.Shows("Unknown FAQ question")), Game.Screen);
        Assert.True(Game.Until(() => !GenericToolTipView.Instance.gameObject.activeSelf));
    }

    [Fact]
    public void ClubChatOpensOnlyOnceTheServerSaysItIsAvailable()
    {
        Game.StartAsNewPlayer();
        int id = PlayerMng.Instance.Player.ID;
        // The push needs the player's socket open and the settings buttons showing, or the state
        // change would not reach them.
        Assert.True(Game.Until(() => Game.Server.IsSocketValid(id) && SettingsButtonsView.Instance.isActiveAndEnabled));
        // Each push is a message code followed by a colon. "22:" makes club chat unavailable and
        // "21:" makes it available, as the waits after each push check.
        Game.Server.PushToPlayer(id, "22:"); // not in a club
        Assert.True(Game.Until(() => !SettingsButtonsView.Instance.ClubChatAvailable));
        // OnChat warns while ClubChatAvailable is false and opens without the warning once it is
        // true.
        Game.Call("SettingsButtonsView.OnChat");
        Assert.True(Game.Shows("Club chat unavailable, did you join a club?"), Game.Screen);
        GenericPopupView.Instance.Hide();

        Game.Server.PushToPlayer(id, "21:");
        Assert.True(Game.Until(() => SettingsButtonsView.Instance.ClubChatAvailable));
        Game.Call("SettingsButtonsView.OnChat");
        Assert.False(Game.Shows("Club chat unavailable, did you join a club?"), Game.Screen);
    }
}
