/*
 * Tests that drive the game client's home hub, profile, community and toast screens end to end
 * against the in-process `Game.Server`, whose `State` holds the players, conversations, follows,
 * notifications and clubs. Each test starts a fresh new player through `Home` or `OpenCommunity`.
 * It then invokes UI handlers by name with `Game.Call` and polls with `Game.Until` until the
 * screen or the server state matches. Assertions compare rendered text (`Game.Shows`,
 * `Game.Screen`) with the server-side record that `Me` resolves. Socket traffic is simulated with
 * `Game.Server.PushToPlayer` strings of the form code:payload, which the client turns into counts,
 * toasts and chat lines.
 */
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

// Home and profile (area 2): the home hub, player data, profiles, follows, messages, notifications, club chat,
// toasts, tooltips and text links, from the start against the server stand-in.
public class HomeTests
{
    /// <summary>
    /// Resolves the server-side record of the logged-in player by the client's player ID, so client
    /// display and server state can be compared. It needs a loaded player: with
    /// `PlayerMng.Instance.Player` null, reading `.ID` throws.
    /// </summary>
    static ServerStub.ServerPlayer Me => Game.Server.State.Players[PlayerMng.Instance.Player.ID];
    /// <summary>
    /// `Object.FindObjectOfType` ignores inactive objects by default, so this is true only while
    /// some active instance of `T` exists in the scene.
    /// </summary>
    static bool Active<T>() where T : Component => Object.FindObjectOfType<T>() != null;
    /// <summary>
    /// Writes into the first `TMP_InputField` found under the component. Popups with several
    /// fields, such as the new-message popup, have their fields set one by one in the tests
    /// instead.
    /// </summary>
    static void Type(Component popup, string text) => popup.GetComponentInChildren<TMP_InputField>().text = text;

    /// <summary>
    /// Every test starts here. It waits for the welcome text so that later handler calls hit a
    /// loaded home view. `Game.Screen` is passed as the failure message so a timeout shows what was
    /// on screen.
    /// </summary>
    static void Home()
    {
        Game.StartAsNewPlayer();
        Assert.True(Game.Until(() => Game.Shows("Welcome to Clint City")), Game.Screen);
    }

    /// <summary>
    /// Waits for both the view and at least one conversation row, so the message list has already
    /// come back from the server before the test goes on.
    /// </summary>
    static void OpenCommunity()
    {
        Home();
        Game.Call("HomeView.OnCommunity");
        Assert.True(Game.Until(() => Active<CommunityView>() && Active<ConversationPrefab>()), Game.Screen);
    }

    [Fact]
    public void HomeShowsThePlayerAndItsButtonsOpenTheirViews()
    {
        // Checks the header texts first. Then, for each of the five buttons, it opens the page,
        // checks the page is active and the home view gone, returns home, and checks the page's
        // own `activeSelf` is off rather than only its parent.
        Home();
        var p = Me;
        // The coin total is formatted with the same `TextUtils.GetMoneyNumber` the view uses, so
        // the comparison holds whatever separators that formatter inserts.
        foreach (var text in new[] { p.Name, "novice", TextUtils.GetMoneyNumber(p.Valleno), "Welcome to Clint City", "The new season has begun" })
            Assert.True(Game.Shows(text), text + " | " + Game.Screen);
        var h = HomeScene.Instance;
        foreach (var (button, page) in new (string, Component)[] { ("OnPlay", h.PlayView), ("OnCollection", h.CollectionView), ("OnMarket", h.MarketView), ("OnMissions", h.MissionsView), ("OnCommunity", h.CommunityView) })
        {
            Game.Call("HomeView." + button);
            Assert.True(Game.Until(() => page.gameObject.activeInHierarchy && !Active<HomeView>()), button);
            Game.Call("HomeScene.OnHome");
            Assert.True(Game.Until(() => Active<HomeView>() && !page.gameObject.activeSelf), button);
        }
        Game.Call("HomeView.OnOptions");
        Assert.True(Game.Until(() => Active<SettingsView>()));
        Game.Call("HomeView.OnProfile");
        // The profile is taken as loaded once it shows the player's server ID behind a `#`.
        Assert.True(Game.Until(() => Active<ProfileView>() && Game.Shows("#" + p.Id)), Game.Screen);
    }

    [Fact]
    public void RefreshedPlayerDataShowsOnHomeWithTheLevelUp()
    {
        Home();
        // Both fields are changed under the state's lock, so nothing else that locks the same
        // object sees one changed without the other.
        lock (Game.Server.State) { Me.Level = 3; Me.Valleno = 4321; }
        Game.Call("HomeView.OnCommunity");
        Assert.True(Game.Until(() => Active<CommunityView>()));
        Game.Call("CommunityView.OnBack"); // Home again: its player data is refreshed
        // Waits until the client's level is 3 and the new coin total is rendered. Both come from
        // the refresh that returning home triggers.
        Assert.True(Game.Until(() => PlayerMng.Instance.Player.LevelNumber == 3 && Game.Shows(TextUtils.GetMoneyNumber(4321))), Game.Screen);
        // The level-up is detected through the captured log output, which `Debug.Lines` exposes.
        Assert.True(Game.Until(() => Debug.Lines.Any(l => l.Contains("Level up anim !"))));
        Assert.True(Game.Until(() => HomeScene.Instance.HomeView.PlayerLevel.text == PlayerMng.Instance.Player.DisplayedLevel), HomeScene.Instance.HomeView.PlayerLevel.text);
        // After the level-up has played, the stored old level must equal the new level, 3.
        Assert.Equal(3, PlayerMng.Instance.Player.OldLevel);
    }

    [Fact]
    public void NewsAndNewCharactersAreListed()
    {
        Home();
        Game.Call("HomeView.OnNews");
        // The news view lists two banners.
        Assert.True(Game.Until(() => Object.FindObjectsOfType<NewsBannerPrefab>().Length == 2), Game.Screen);
        Assert.True(Game.Shows("Riverside docks reopen") && Game.Shows("Marina and Captain Rook are back in the harbour."), Game.Screen);
        // Picks the banner by its title text rather than by position, clicks it, and expects the
        // last opened URL to carry that news item's subject id, 12.
        Object.FindObjectsOfType<NewsBannerPrefab>().First(n => n.GetComponentsInChildren<TextMeshProUGUI>().Any(t => t.text == "Riverside docks reopen")).OnClick();
        Assert.Contains("id_subject=12", Application.OpenedURLs.Last());

        NewBloodsView.Instance.Show();
        // Counts only the cards under `NewBloodsView`'s own transform, because `CardUIPrefab`
        // instances elsewhere in the scene would also be found. The IDs are sorted so display
        // order doesn't matter.
        Assert.Equal(new[] { 203, 303 }, Object.FindObjectsOfType<CardUIPrefab>().Where(c => c.transform.IsChildOf(NewBloodsView.Instance.transform)).Select(c => c.Card.ID).OrderBy(i => i));
    }

    [Fact]
    public void ProfileShowsAndEditsBioUsernameMailAndPassword()
    {
        Home();
        Game.Call("HomeView.OnProfile");
        // The profile is ready once the email prompt and a percent value are both shown.
        Assert.True(Game.Until(() => Game.Shows("1. Enter a valid Email address") && Game.Shows("%")), Game.Screen);

        Game.Call("ProfileView.OnEditBiography");
        Assert.True(Game.Shows("Change biography"), Game.Screen);
        Type(GenericPopupView.Instance, "Ghostown forever");
        Game.Call("GenericPopupView.OnYes");
        Assert.True(Game.Until(() => Game.Shows("Biography changed!")));
        // The server's copy is read through the JSON that `ToClient` builds, the same shape the
        // client receives.
        Assert.Equal("Ghostown forever", (string)Me.ToClient()["bio"]);
        Assert.True(Game.Shows("Ghostown forever"));

        Game.Call("ProfileView.OnEditUsername");
        Type(GenericPopupView.Instance, "Rookie77");
        Game.Call("GenericPopupView.OnYes");
        Assert.True(Game.Until(() => PlayerMng.Instance.Player.Name == "Rookie77" && Game.Shows("Username changed!")));
        Assert.Equal("Rookie77", Me.Name);

        Game.Call("ProfileView.OnEditMail");
        Type(GenericPopupView.Instance, "rookie@example.com");
        Game.Call("GenericPopupView.OnYes");
        Assert.True(Game.Until(() => Game.Shows("Email changed!") && Game.Shows("rookie@example.com")), Game.Screen);
        Assert.Equal("rookie@example.com", Me.Email);

        Game.Call("ProfileView.OnEditPassword");
        // The password popup is answered three times in a row. The first entry is left empty and
        // the second and third are identical, so the change goes through.
        foreach (var typed in new[] { "", "s3cret!", "s3cret!" })
        {
            Type(GenericPopupView.Instance, typed);
            Game.Call("GenericPopupView.OnYes");
        }
        Assert.True(Game.Until(() => Game.Shows("Password changed!")), Game.Screen);
        Assert.Equal("s3cret!", Me.Password);
    }

    [Fact]
    public void AvatarPictureAndFrameChange()
    {
        Home();
        // Writes a small file to the temp folder and points `SFB_OPEN_FILE` at it. The avatar edit
        // then uploads that file, as the `.gif` URL check below confirms.
        string gif = Path.Combine(Path.GetTempPath(), "home-avatar.gif");
        File.WriteAllBytes(gif, new byte[] { 71, 73, 70, 56, 57, 97, 1, 0, 1, 0 });
        System.Environment.SetEnvironmentVariable("SFB_OPEN_FILE", gif);
        // The `finally` clears the variable even on failure, so later tests don't pick up these
        // paths.
        try
        {
            Game.Call("HomeView.OnProfile");
            Assert.True(Game.Until(() => Game.Shows("Avatar frame")));
            Game.Call("ProfileView.OnEditAvatar");
            Assert.True(Game.Until(() => PlayerMng.Instance.Player.PictureURL.EndsWith(".gif")));
            // The client's new picture URL must match the one the server stored.
            Assert.Equal(PlayerMng.Instance.Player.PictureURL, (string)Me.ToClient()["pictureURL"]);
            string png = Path.ChangeExtension(gif, ".png");
            File.WriteAllBytes(png, new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }); // a PNG: its bytes are sent as a jpg
            System.Environment.SetEnvironmentVariable("SFB_OPEN_FILE", png);
            Game.Call("ProfileView.OnUploadAvatar");
            Assert.True(Game.Until(() => PlayerMng.Instance.Player.PictureURL.EndsWith(".jpg")), Game.Screen);
        }
        finally { System.Environment.SetEnvironmentVariable("SFB_OPEN_FILE", null); }

        // The frame selector lists two items, and `Game.Call` on `SelectorItemPrefab` clicks the
        // first of them.
        Game.Call("ProfileView.OnSelectAvatarFrame");
        Assert.True(Game.Until(() => Object.FindObjectsOfType<SelectorItemPrefab>().Length == 2)); // Best, None
        Game.Call("SelectorItemPrefab.OnClick"); // the first: Best
        Assert.True(Game.Until(() => Game.Shows("Avatar frame : <color=#FEC501>Best</color>")), Game.Screen);
        // The server keeps the frame as a lowercase key, while the profile shows its coloured
        // display name.
        Assert.Equal("best", (string)Me.ToClient()["avatarFrame"]);
    }

    [Fact]
    public void HomeShowsTheGameTimeAndGhostownsBonusOfTheHour()
    {
        Home();
        bool day = System.DateTime.UtcNow.Hour < 12; // the seed's dayTimeRange: 12 hours of day, then 12 of night (UTC)
        // The shown game time is UTC plus six hours in `HH:mm`; for example, at 10:15 UTC the
        // screen must show 16:15.
        Assert.True(Game.Until(() => Game.Shows(System.DateTime.UtcNow.AddHours(6).ToString("HH:mm"))), Game.Screen); // the day starts at 06:00
        Game.Call("HomeView.ShowGTPopup");
        // Exactly one of the two bonuses may show: before 12:00 UTC only `Damage +2`, otherwise
        // only `Power +2`.
        Assert.True(Game.Shows(day ? "Damage +2" : "Power +2") && !Game.Shows(day ? "Power +2" : "Damage +2"), Game.Screen);
    }

    [Fact]
    public void AnotherPlayersProfileFollowsAndWritesToThem()
    {
        Home();
        // Opens player 1002's profile directly. The profile counts as loaded once its biography
        // appears.
        OtherProfileView.Instance.ShowPlayerProfile(new Player(1002, "bob"), true);
        Assert.True(Game.Until(() => Game.Shows("Ghostown collector since day one.")), Game.Screen);
        // The points are formatted with `GetCleanNumber` and followed by a size tag, exactly as
        // the profile renders them.
        Assert.True(Game.Shows("veteran") && Game.Shows("Clint City Rookies") && Game.Shows("ID #1002") && Game.Shows(TextUtils.GetCleanNumber(1250L) + " <size=24>pts</size>"), Game.Screen);

        // Following toggles. The first call adds the pair (me, 1002) to the server's `Follows` and
        // the button reads Unfollow; the second call removes the pair and the label.
        Game.Call("OtherProfileView.OnFollowUnfollow");
        Assert.True(Game.Until(() => Game.Shows("Unfollow")));
        Assert.Contains((Me.Id, 1002), Game.Server.State.Home.Follows);
        Game.Call("OtherProfileView.OnFollowUnfollow");
        Assert.True(Game.Until(() => !Game.Server.State.Home.Follows.Contains((Me.Id, 1002)) && !Game.Shows("Unfollow")));

        Game.Call("OtherProfileView.OnChallenge");
        Assert.True(Game.Shows("Challenge bob") && Game.Shows("Add a message to your challenge"), Game.Screen);
        Game.Call("GenericPopupView.OnYes");
        // Only checks that the challenge request reached the server log; the request's outcome is
        // not asserted here.
        Assert.True(Game.Until(() => Game.Server.Log.Contains("battles.challenge"))); // the rooms' rules answer it

        // The same profile is opened again, this time with `false` as the second argument, before
        // sending a private message from it.
        OtherProfileView.Instance.ShowPlayerProfile(new Player(1002, "bob"), false);
        Assert.True(Game.Until(() => Active<OtherProfileView>() && Game.Shows("ID #1002")));
        Game.Call("OtherProfileView.OnSendMP");
        var popup = Object.FindObjectOfType<NewMessagePopupView>();
        var fields = popup.GetComponentsInChildren<TMP_InputField>();
        // The popup's fields are, in order, recipient, subject and body. The recipient comes
        // pre-filled from the profile.
        Assert.Equal("bob", fields[0].text);
        fields[1].text = "Deck advice";
        fields[2].text = "Which Ghostown cards should I buy?";
        popup.OnSend();
        Assert.True(Game.Until(() => !popup.gameObject.activeSelf));
        var sent = Game.Server.State.ConversationsOf(1002).First();
        // The server must hold a conversation for player 1002 whose subject and last message body
        // match what was typed.
        Assert.Equal(("Deck advice", "Which Ghostown cards should I buy?"), (sent.Subject, sent.Messages.Last().Body));
    }

    [Fact]
    public void ConversationsOpenAnswerStartAndDelete()
    {
        OpenCommunity();
        // The seed gives the new player two conversations.
        Assert.True(Game.Until(() => Object.FindObjectsOfType<ConversationPrefab>().Length == 2));
        Assert.True(Game.Shows("Welcome to Clint City") && Game.Shows("Trading") && Game.Shows("carol"), Game.Screen);
        Object.FindObjectsOfType<ConversationPrefab>().First(c => c.Conversation.Subject == "Trading").OnClick();
        Assert.True(Game.Until(() => Game.Shows("Got any Riverside cards to trade?")), Game.Screen);

        Type(HomeScene.Instance.CommunityView, "Sure, I have Marina");
        Game.Call("CommunityView.OnReply");
        Assert.True(Game.Until(() => Game.Shows("Sure, I have Marina")), Game.Screen);
        var trading = Game.Server.State.Home.Conversations.First(c => c.Subject == "Trading");
        // The reply must be stored from me to 1003, the other party of the `Trading` conversation.
        Assert.Equal((Me.Id, 1003), (trading.Messages.Last().From, trading.Messages.Last().To));

        Game.Call("CommunityView.OnNewMessage");
        var fields = Object.FindObjectOfType<NewMessagePopupView>().GetComponentsInChildren<TMP_InputField>();
        fields[0].text = "alice"; fields[1].text = "Hello"; fields[2].text = "Want to fight?";
        Game.Call("NewMessagePopupView.OnSend");
        Assert.True(Game.Until(() => Object.FindObjectsOfType<ConversationPrefab>().Length == 3), Game.Screen); // the list is loaded again
        // The new conversation appears on the recipient's side on the server.
        Assert.Contains(Game.Server.State.ConversationsOf(1001), c => c.Subject == "Hello");

        // Deleting asks for confirmation, then removes the row.
        Object.FindObjectsOfType<ConversationPrefab>().First(c => c.Conversation.Subject == "Hello").OnDelete();
        Game.Call("GenericPopupView.OnYes");
        Assert.True(Game.Until(() => Object.FindObjectsOfType<ConversationPrefab>().Length == 2));
        // Deletion removes the conversation only from my list, as the next assertion checks on
        // player 1001's side.
        Assert.DoesNotContain(Game.Server.State.ConversationsOf(Me.Id), c => c.Subject == "Hello");
        Assert.Contains(Game.Server.State.ConversationsOf(1001), c => c.Subject == "Hello"); // still there for alice
    }

    [Fact]
    public void FollowersAndFollowedAreListedAndFollowedBack()
    {
        OpenCommunity();
        Game.Call("CommunityView.OnFriends");
        // The friends tab opens on the followers list, which shows two players.
        Assert.True(Game.Until(() => Object.FindObjectsOfType<FollowerPrefab>().Length == 2 && Game.Shows("Followers")), Game.Screen);
        Assert.True(Game.Shows("bob") && Game.Shows("carol") && Game.Shows("Lvl 14"), Game.Screen);
        // Following back player 1003 from the followers list adds the pair (me, 1003).
        Object.FindObjectsOfType<FollowerPrefab>().First(f => f.Player.Name == "carol").OnFollow();
        Assert.True(Game.Until(() => Game.Server.State.Home.Follows.Contains((Me.Id, 1003))));

        Game.Call("CommunityView.OnFollowersFollowed");
        // The followed tab now holds one row, the player just followed back.
        Assert.True(Game.Until(() => Game.Shows("Followed") && Object.FindObjectsOfType<FollowerPrefab>().Length == 1), Game.Screen);
        Object.FindObjectOfType<FollowerPrefab>().OnFollow(); // unfollow
        Assert.True(Game.Until(() => !Game.Server.State.Home.Follows.Contains((Me.Id, 1003))));
        // The row is still there after the unfollow, and opening it shows player 1003's profile.
        Object.FindObjectOfType<FollowerPrefab>().OpenProfile();
        Assert.True(Game.Until(() => Active<OtherProfileView>() && Game.Shows("ID #1003")), Game.Screen);
    }

    [Fact]
    public void NotificationsAreReadClaimedAndDeleted()
    {
        OpenCommunity();
        // The badge text is searched among inactive children too (`true`), since it may sit under
        // a hidden object.
        Assert.True(Game.Until(() => HomeScene.Instance.HomeView.GetComponentsInChildren<TextMeshProUGUI>(true).Any(t => t.text == "4"))); // 2 messages + 2 notifications unread
        Game.Call("CommunityView.OnNotifications");
        Assert.True(Game.Until(() => Object.FindObjectsOfType<NotificationPrefab>().Length == 2), Game.Screen);
        var gift = Object.FindObjectsOfType<NotificationPrefab>().First(n => n.Notification.Title == "Welcome gift");
        // Opening the gift shows its body and marks it read. The unread count drops from 2 to 1
        // both in `NotificationsMng` and on the server.
        gift.OnClick();
        Assert.True(Game.Until(() => Game.Shows("Here are some Clintz to start your collection.") && NotificationsMng.Instance.NbNotificationsUnread == 1), Game.Screen);
        Assert.Equal(1, Game.Server.State.UnreadNotifications(Me.Id));

        long valleno = Me.Valleno;
        // Claiming the rewards opens `RewardsView` and credits 200 coins on the server.
        Game.Call("CommunityView.OnClickOnNotificationRewards");
        Assert.True(Game.Until(() => Active<RewardsView>()));
        Assert.Equal(valleno + 200, Me.Valleno);

        gift.OnDelete();
        Game.Call("GenericPopupView.OnYes");
        // After the confirmation the list shows one notification, and the gift is gone from the
        // server for this player.
        Assert.True(Game.Until(() => Object.FindObjectsOfType<NotificationPrefab>().Length == 1));
        Assert.DoesNotContain(Game.Server.State.Home.Notifications, n => n.PlayerId == Me.Id && n.Title == "Welcome gift");

        Game.Server.PushToPlayer(Me.Id, "9:7"); // the socket's counts
        Game.Server.PushToPlayer(Me.Id, "10:3");
        // Code 9 carries the unread notification count and code 10 the unread message count, so
        // the pushes above give 7 and 3.
        Assert.True(Game.Until(() => NotificationsMng.Instance.NbNotificationsUnread == 7 && NotificationsMng.Instance.NbMessagesUnread == 3));
        Assert.True(Game.Shows("7") && Game.Shows("3"), Game.Screen);
    }

    [Fact]
    public void LiveToastsShowOneAfterAnother()
    {
        Home();
        // Code 37 with kind 5 carries a Base64 player name for the live-video toast. Kind 2 has no
        // payload and is the versus-event toast.
        Game.Server.PushToPlayer(Me.Id, "37:5:" + System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("bob")));
        Game.Server.PushToPlayer(Me.Id, "37:2");
        Assert.True(Game.Until(() => Game.Shows("A live video by bob is available right now!")), Game.Screen);
        // While the first toast is up, the second one waits.
        Assert.False(Game.Shows("A versus event is available in game rooms!"));
        // The second toast shows only after the first has gone.
        Assert.True(Game.Until(() => Game.Shows("A versus event is available in game rooms!") && !Game.Shows("A live video by bob")), Game.Screen);
    }

    [Fact]
    public void ClubChatLoadsSendsAndReceives()
    {
        Home();
        Assert.True(Game.Until(() => SettingsButtonsView.Instance.ClubChatAvailable && Active<SettingsButtonsView>())); // the socket's 21
        Game.Call("SettingsButtonsView.OnChat");
        // The chat loads the club's earlier lines, including a join notice.
        Assert.True(Game.Until(() => Game.Shows("Hi all, anyone up for a fight?") && Game.Shows("Later tonight!") && Game.Shows("bob joined the club")), Game.Screen);

        ClubChatView.Instance.GetComponentInChildren<TMP_InputField>().text = "Count me in";
        Game.Call("ClubChatView.OnSend");
        // The sent line shows only once the server echoes it back, and it is stored last in club
        // 7.
        Assert.True(Game.Until(() => Game.Shows("Count me in")), Game.Screen); // back through the socket's 23
        Assert.Equal("Count me in", (string)Game.Server.State.Home.Clubs[7].Messages.Last()["message"]);

        // A code 24 push with player id 0 and an empty login carries only a text line, which the
        // open chat shows.
        Game.Server.PushToPlayer(Me.Id, "24:{\"playerID\":0,\"playerLogin\":\"\",\"playerLevel\":0,\"timestamp\":" + ServerStub.ServerState.Now + ",\"message\":\"carol joined the club\"}");
        Assert.True(Game.Until(() => Game.Shows("carol joined the club")), Game.Screen);

        Game.Call("ClubChatView.Hide"); // a message while the chat is closed shows once when it opens again
        Assert.True(Game.Until(() => !Active<ClubChatView>()));
        Game.Server.PushToPlayer(Me.Id, "23:{\"playerID\":1002,\"playerLogin\":\"bob\",\"playerLevel\":14,\"timestamp\":" + ServerStub.ServerState.Now + ",\"message\":\"See you there\"}");
        // While the chat is closed, the line is still appended to
        // `ClubChatMng.Instance.ChatContent`.
        Assert.True(Game.Until(() => ClubChatMng.Instance.ChatContent.Last().Message == "See you there"));
        Game.Call("SettingsButtonsView.OnChat");
        Assert.True(Game.Until(() => Game.Shows("See you there")), Game.Screen);
        // `Assert.Single` checks that reopening renders the stored line exactly once rather than
        // twice.
        Assert.Single(UnityEngine.UI.ScreenText.ActiveTexts(), t => t.Contains("See you there"));
    }

    [Fact]
    public void CurrencyTooltipsShowAndGoWhereTheySay()
    {
        Home();
        Game.Call("HomeView.OnValleno");
        // The coin tooltip shows the server's coin total through `GetCleanNumber` next to its
        // market action.
        Assert.True(Game.Until(() => Game.Shows("Open the market") && VallenoToolTipView.Instance.GetComponentsInChildren<TextMeshProUGUI>().Any(t => t.text == Me.Valleno.GetCleanNumber())), Game.Screen);
        Game.Call("VallenoToolTipView.OnAction");
        // The tooltip's action opens the market and closes both the home view and the tooltip.
        Assert.True(Game.Until(() => HomeScene.Instance.MarketView.isActiveAndEnabled && !Active<HomeView>() && !Active<VallenoToolTipView>()));

        Game.Call("HomeScene.OnHome");
        Assert.True(Game.Until(() => Active<HomeView>()));
        Game.Call("HomeView.OnCredits");
        Assert.True(Game.Until(() => Game.Shows("Open the shop")), Game.Screen);
        Game.Call("CreditsToolTipView.OnAction");
        Assert.True(Game.Until(() => HomeScene.Instance.ShopView.isActiveAndEnabled && !Active<HomeView>()));

        Game.Call("HomeScene.OnHome");
        Assert.True(Game.Until(() => Active<HomeView>()));
        Game.Call("HomeView.OnXPCurrency");
        Game.Call("HomeView.OnXPBar");
        // Checked without waiting: both tooltips are open right after the two calls, and the
        // second does not close the first.
        Assert.True(Active<XPToolTipView>() && Active<BattlePointsToolTipView>());
        Assert.True(Game.Shows("0<size=36> / " + TextUtils.GetCleanNumber(1000L) + "</size>"), Game.Screen); // the XP reserve: current / max
    }

    [Fact]
    public void LinksInTextsOpenTheirTarget()
    {
        OpenCommunity();
        Object.FindObjectsOfType<ConversationPrefab>().First().OnClick();
        // Types a reply whose links are written as kind:id:Base64 name, one each for a player, a
        // character and a forum subject. `Program.Type` returns "ok" when the field accepted the
        // text.
        Assert.Equal("ok", Program.Type("replyInputfield Meet player:1003:" + TextUtils.Base64Encode("carol") + " and character:203:" + TextUtils.Base64Encode("Foreman Kruger") + " forumsubject:12:" + TextUtils.Base64Encode("Deck help")));
        Game.Call("CommunityView.OnReply");
        // The sent reply renders the character reference as a `card:203` link tag.
        Assert.True(Game.Until(() => Game.Screen.Contains("<link=\"card:203\">")), Game.Screen);
        Game.Run(0.1f); // its first frame
        // `Program.Link` clicks a link by its shown text. The player link opens that player's
        // profile.
        Assert.Equal("ok", Program.Link("carol"));
        Assert.True(Game.Until(() => Active<OtherProfileView>() && Game.Shows("ID #1003")), Game.Screen);
        Assert.Equal("ok", Program.Link("Foreman Kruger"));
        Assert.True(Game.Until(() => Active<InfoCardView>()), Game.Screen);
        Assert.Equal("ok", Program.Link("Deck help"));
        // The forum link opens the portal's forum URL with the subject id 12 at its end.
        Assert.StartsWith("https://www.game-portal.example/community/forum/?consumer_key=", Application.OpenedURLs.Last());
        Assert.EndsWith("&id_subject=12", Application.OpenedURLs.Last());
    }

    // --- rules and error paths ---

    [Fact]
    public void APlayerRefreshThatCannotReachTheServerLogsOut()
    {
        Home();
        // With the server stopped, a player reload fails. The client drops the player, shows a
        // connection error and deletes the saved `ACCESS_TOKEN`.
        Game.Server.Stop();
        PlayerMng.Instance.LoadPlayer(null);
        Assert.True(Game.Until(() => PlayerMng.Instance.Player == null && Game.Shows("Connection error")), Game.Screen);
        Assert.False(SaveHandler.HasValue("ACCESS_TOKEN"));
    }

    [Fact]
    public void AMessageWithAnEmptyFieldIsRefused()
    {
        OpenCommunity();
        Game.Call("CommunityView.OnNewMessage");
        var popup = Object.FindObjectOfType<NewMessagePopupView>();
        var fields = popup.GetComponentsInChildren<TMP_InputField>();
        // An empty subject is refused by the client: after a second the popup is still open and no
        // `messaging.send` call was made.
        fields[0].text = "bob"; fields[1].text = ""; fields[2].text = "No subject here";
        popup.OnSend();
        Game.Run(1);
        Assert.True(popup.gameObject.activeSelf);
        Assert.DoesNotContain("messaging.send", Game.Server.Log);

        // With an unknown recipient the server's error is shown and the popup stays open for a
        // correction.
        fields[0].text = "nobody"; fields[1].text = "Hi";
        popup.OnSend();
        Assert.True(Game.Until(() => Game.Shows("This player does not exist")), Game.Screen);
        Assert.True(popup.gameObject.activeSelf);
    }

    [Fact]
    public void ProfileEditsTheServerRefusesChangeNothing()
    {
        Home();
        string name = PlayerMng.Instance.Player.Name;
        Game.Call("HomeView.OnProfile");
        Assert.True(Game.Until(() => Active<ProfileView>()));
        Game.Call("ProfileView.OnEditUsername");
        Type(GenericPopupView.Instance, "bob");
        Game.Call("GenericPopupView.OnYes");
        // A taken nickname leaves the name unchanged both on the server and in the client.
        Assert.True(Game.Until(() => Game.Shows("This nickname is already taken")), Game.Screen);
        Assert.Equal(name, Me.Name);
        Assert.Equal(name, PlayerMng.Instance.Player.Name);

        Game.Call("ProfileView.OnEditMail");
        Type(GenericPopupView.Instance, "not-a-mail");
        Game.Call("GenericPopupView.OnYes");
        Assert.True(Game.Until(() => Game.Shows("This e-mail address is not valid")), Game.Screen);
        // An invalid address is refused, and the new player's email stays as it was.
        Assert.Equal("", Me.Email);

        // Records how many calls the log holds now, so `Skip(calls)` below looks only at requests
        // made after this point.
        int calls = Game.Server.Log.Count;
        Game.Call("ProfileView.OnEditPassword");
        foreach (var typed in new[] { "", "first-one", "second-one" })
        {
            Type(GenericPopupView.Instance, typed);
            Game.Call("GenericPopupView.OnYes");
        }
        // A confirmation that differs from the new password is caught by the client, and no
        // `general.changePassword` request is sent.
        Assert.True(Game.Shows("Your new password confirmation doesn't match, please try again"), Game.Screen);
        Assert.DoesNotContain("general.changePassword", Game.Server.Log.Skip(calls));
    }

    [Fact]
    public void TwoFactorCodesGuardTheAccount()
    {
        Home();
        // Gives the server record an email and a password, so the profile reports a password as
        // set and allows 2FA.
        lock (Game.Server.State) { Me.Email = "rookie@example.com"; Me.Password = "s3cret!"; }
        Game.Call("HomeView.OnProfile");
        Assert.True(Game.Until(() => Game.Shows("Not set") && PlayerMng.Instance.Player.IsPasswordSet), Game.Screen);
        Game.Call("ProfileView.On2FA");
        Type(PhoneNumberInputView.Instance, "612345678");
        Game.Call("PhoneNumberInputView.OnOk");
        Game.Call("TWOFACodeInputView.OnSendCode");
        // The server keeps the sent code in `Pending2FACode`, and the test types that value back.
        Assert.True(Game.Until(() => Me.Pending2FACode != null));
        Type(TWOFACodeInputView.Instance, Me.Pending2FACode);
        Game.Call("TWOFACodeInputView.OnOk");
        // Once enabled, the profile shows the phone masked except for its last four digits.
        Assert.True(Game.Until(() => Game.Shows("Succesfully enabled 2FA for this account") && Game.Shows("******5678")), Game.Screen);
        Assert.EndsWith("612345678", Me.Number);

        Game.Call("ProfileView.OnEditMail");
        Type(GenericPopupView.Instance, "other@example.com");
        Game.Call("GenericPopupView.OnYes");
        // Checked without waiting: with 2FA on, changing the mail opens the code input straight
        // away.
        Assert.True(Active<TWOFACodeInputView>()); // asked for a code now
        Type(TWOFACodeInputView.Instance, "000000");
        Game.Call("TWOFACodeInputView.OnOk");
        Assert.True(Game.Until(() => Game.Shows("Wrong 2FA code")), Game.Screen);
        // A wrong code shows an error and leaves the stored email unchanged.
        Assert.Equal("rookie@example.com", Me.Email);
    }

    [Fact]
    public void ReadingAConversationLowersTheUnreadCountAndRewardsAreClaimedOnce()
    {
        OpenCommunity();
        // The seed has two unread conversations.
        Assert.True(Game.Until(() => NotificationsMng.Instance.NbMessagesUnread == 2));
        Object.FindObjectsOfType<ConversationPrefab>().First(c => c.Conversation.Subject == "Welcome to Clint City").OnClick();
        Assert.True(Game.Until(() => NotificationsMng.Instance.NbMessagesUnread == 1)); // the server's 10 after reading
        Assert.Equal(1, Game.Server.State.UnreadMessages(Me.Id));

        Game.Call("CommunityView.OnNotifications");
        Assert.True(Game.Until(() => Object.FindObjectsOfType<NotificationPrefab>().Length == 2));
        Object.FindObjectsOfType<NotificationPrefab>().First(n => n.Notification.Title == "Welcome gift").OnClick();
        long valleno = Me.Valleno;
        Game.Call("CommunityView.OnClickOnNotificationRewards");
        Assert.True(Game.Until(() => Me.Valleno == valleno + 200));
        RewardsView.Instance.gameObject.SetActive(false);
        Game.Call("CommunityView.OnClickOnNotificationRewards");
        // The second claim still reaches the server, and the log shows two reward calls.
        Assert.True(Game.Until(() => Game.Server.Log.Count(c => c == "notifications.notificationRewards") == 2));
        Game.Run(1);
        // The balance has risen by 200 only once, so rewards are claimed once.
        Assert.Equal(valleno + 200, Me.Valleno);
    }

    [Fact]
    public void YearlyRecapTellsThePlayersYearOnceThenFromTheProfile()
    {
        Home();
        // Sets the recap's months to the current month only. The second save line marks the recap
        // as not yet shown on this device.
        Game.Server.State.Home.Recap["months"] = new System.Text.Json.Nodes.JsonArray(System.DateTime.UtcNow.Month); // the recap's months
        SaveHandler.SetValue("YEARLY_RECAP_SHOWN", false); // a device that has not shown it yet
        Game.Run(1.5f);
        // Restarts the game on the same session, so the recap shows on the way in.
        Game.Start(keepSession: true);
        // The collection count in the recap must match the server's collection for this player.
        Assert.True(Game.Until(() => Game.Shows("You fought 1 fights this year") && Game.Shows("Your collection holds " + Me.Collection.Count + " cards")), Game.Screen);
        Game.Call("YearlyRecapView.OnClose");
        Game.Call("HomeView.OnProfile");
        Assert.True(Game.Until(() => Active<ProfileView>()), Game.Screen);
        Game.Call("ProfileView.OnYearlyRecap");
        // The recap can be opened again later from the profile.
        Assert.True(Game.Until(() => Game.Shows("Go on, Kate!")), Game.Screen);
    }

    [Fact]
    public void AToastTellsEveryoneTheSlotMachinesUniqueRewardIsWon()
    {
        Home();
        // Waits for this player's socket, so the broadcast that the win triggers can reach this
        // client.
        Assert.True(Game.Until(() => Game.Server.IsSocketValid(Me.Id)));
        var alice = Game.Server.State.Players[1001];
        alice.Valleno = 100000;
        while (!Game.Server.State.SlotUniqueRewardWon) Game.CallAs(alice, "slotmachine.spin", new System.Text.Json.Nodes.JsonObject { ["bet"] = 10 }); // alice plays on her own device
        Assert.True(Game.Until(() => Game.Shows("Foreman Kruger (level 5) has been won")), Game.Screen);
    }

    [Fact]
    public void TheProfilesCollectionValueComesFromTheMarketsLowestOffers()
    {
        Home();
        // Offers with `RecipientId` 0 are the public ones.
        var sales = Game.Server.State.MarketSales.Where(s => s.RecipientId == 0);
        // For each owned copy this takes the lowest public price for the same character and state,
        // or 0 when there is none. For example, a copy with offers at 120 and 150 adds 120.
        long value = Me.Collection.Sum(o => sales.Where(s => s.CharacterId == o.CharacterId && s.State == o.State).Select(s => s.Price).DefaultIfEmpty(0).Min());
        Assert.True(value > 0);
        Game.Call("HomeView.OnProfile");
        // The profile shows that sum with `GetMoneyNumber` at size 48.
        Assert.True(Game.Until(() => Active<ProfileView>() && Game.Shows(TextUtils.GetMoneyNumber(value, 48f))), value + " | " + Game.Screen);
    }

    [Fact]
    public void TheProfilesAndSlotMachinesFaqLinksAnswer()
    {
        Home();
        Game.Call("HomeView.OnProfile");
        Assert.True(Game.Until(() => Active<ProfileView>()), Game.Screen);
        // Each FAQ handler must show a text containing its answer; the slot machine's info link is
        // checked from the profile screen too.
        foreach (var (link, answer) in new[] { ("ProfileView.OnFAQ", "turn on the two-factor code"), ("ProfileView.OnRankFAQ", "each clan has its own rank"), ("SlotMachinePopupView.OnInfos", "enough bonuses win the unique reward") })
        {
            Game.Call(link);
            Assert.True(Game.Until(() => Game.Shows(answer)), link + " | " + Game.Screen);
        }
    }

    [Fact]
    public void LoggingOutFromTheProfilesAccountTabClosesTheProfileOnLogin()
    {
        Home();
        Game.Call("HomeView.OnProfile");
        Assert.True(Game.Until(() => Active<ProfileView>()), Game.Screen);
        // Logs out from the profile's settings tab. The test passes once the login scene is active
        // and no profile view remains.
        Game.Call("ProfileView.OnSettings");
        Game.Call("ProfileView.OnLogout");
        Assert.True(Game.Until(() => Game.Scene == "Login" && LoginScene.Instance != null && LoginScene.Instance.isActiveAndEnabled && !Active<ProfileView>()), Game.Screen);
    }
}
