/*
 * Launches the game under different saved files, server states and system languages, and follows
 * it from the Login scene into Home. Game.Start restarts the client, keeping its save and session
 * when keepSession is set. Game.Server.State presets the server, and Game.Server.Log records which
 * calls the client made. OnLogin is the shared wait target. Tests that need a signed-in player
 * begin with Game.StartAsNewPlayer, and checks on saved state run the frame loop past the
 * once-a-second save before restarting.
 */
using System.Linq;
using System.Net.Http;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The start (area 1): from launch to the Login screen and into Home, against the server stand-in.
public class StartTests
{
    /// <summary>
    /// Requires the scene name, a LoginScene instance and that instance being active, so calls on
    /// LoginScene after the wait find it in place.
    /// </summary>
    static bool OnLogin() => Game.Scene == "Login" && LoginScene.Instance != null && LoginScene.Instance.isActiveAndEnabled;

    [Fact]
    public void LaunchShowsLoginOrTheStatusPopups()
    {
        Game.Start();
        Assert.True(Game.Until(OnLogin), Game.Screen);
        // A fresh launch asks the server for a request token before it shows Login.
        Assert.Contains("auth.getRequestToken", Game.Server.Log);

        System.IO.File.WriteAllText(System.IO.Path.Combine(Application.persistentDataPath, "save.ur"), "null"); // a save file that holds no object
        // A save file holding only null still leads to Login.
        Game.Start(keepSession: true);
        Assert.True(Game.Until(OnLogin), Game.Screen);

        // With maintenance on, the popup shows MaintenanceEnd as a reopening time in local time.
        // The expected text is built with ToLocalTime so it holds in any time zone.
        Game.Server.State.Maintenance = true;
        Game.Server.State.MaintenanceEnd = 1893456000;
        Game.Start(keepSession: true);
        Assert.True(Game.Until(() => Game.Shows("estimated reopening")), Game.Screen);
        Assert.Contains(new System.DateTime(2030, 1, 1, 0, 0, 0, System.DateTimeKind.Utc).ToLocalTime().ToString(), Game.Screen);

        Game.Server.State.Maintenance = false;
        // A required version the game doesn't meet shows the update popup, and the client stays
        // off Login.
        Game.Server.State.RequiredVersion = "9.0.0";
        Game.Start(keepSession: true);
        Assert.True(Game.Until(() => Game.Shows("A new version of Urban Rivals is available")), Game.Screen);
        Assert.NotEqual("Login", Game.Scene);
    }

    [Fact]
    public void NewPlayerReachesHome()
    {
        Game.StartAsNewPlayer();
        var player = Game.Server.State.Players[PlayerMng.Instance.Player.ID];
        Assert.True(Game.Shows(player.Name), Game.Screen);
        Assert.True(Game.Shows(player.Valleno.ToString()), Game.Screen);
        Assert.True((bool)player.Onboarding["isFightDone"]); // the start went through the first fight against Kate
        // Distinct keeps the first occurrence of each call, so this checks the order in which
        // these calls first reached the server, ignoring other calls and repeats.
        Assert.Equal(new[] { "auth.register", "auth.getAccessToken", "general.config", "general.initPlayer", "clans.get", "collections.get", "therift.data" },
            Game.Server.Log.Where(c => new[] { "auth.register", "auth.getAccessToken", "general.config", "general.initPlayer", "clans.get", "collections.get", "therift.data" }.Contains(c)).Distinct());
        // The socket connects after Home is shown, so it is polled.
        Assert.True(Game.Until(() => Game.Server.IsSocketValid(player.Id)));
    }

    [Fact]
    public void ComingBackReusesTheSessionOrLogsInOnTheWeb()
    {
        Game.StartAsNewPlayer();
        string name = PlayerMng.Instance.Player.Name;
        Game.Run(1.5f); // the save is written once a second
        Game.Start(keepSession: true);
        Assert.True(Game.Until(() => Game.Scene == "Home" && Game.Shows(name)), Game.Screen);

        // A plain Start drops the session, so the client has to log in again.
        Game.Start();
        Assert.True(Game.Until(OnLogin));
        // While not logged in on the web, the check shows a message and goes back to Login with a
        // new request token, the second one in the log.
        Game.Call("ServerMng.CheckWebLogin");
        Assert.True(Game.Until(() => Game.Shows("You are not logged in")), Game.Screen);
        Assert.True(Game.Until(() => OnLogin() && Game.Server.Log.Count(c => c == "auth.getRequestToken") == 2)); // logged out: a new request token

        Assert.True(Game.Until(() => // once the client holds its new request token, the page opened for it accepts the login
        {
            Game.Call("LoginScene.OnWebLogin");
            // The seeded web account's login form is posted to the page the client opened, as a
            // browser login would post it.
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { { "login", "alice" }, { "password", "secret" } });
            return new HttpClient().PostAsync(Application.OpenedURLs.Last(), form).Result.IsSuccessStatusCode;
        }));
        // Leaving and returning to the app lets the client pick up the finished web login.
        Application.SetFocus(false);
        Application.SetFocus(true);
        Assert.True(Game.Until(() => Game.Scene == "Home" && Game.Shows("alice")), Game.Screen);
        // alice's last login was 40 days ago, in the previous EFC season: told once, with the day's login rewards
        Assert.True(Game.Until(() => Game.Shows("Welcome back alice") && Game.Shows("A new season of EFC has started!") && Game.Shows("x100")), Game.Screen);
        // The login reward is credited on the server, not only shown.
        Assert.Equal(1600, Game.Server.State.FindPlayer("alice").Valleno);
        Game.Run(1.5f);
        Game.Start(keepSession: true);
        Assert.True(Game.Until(() => Game.Scene == "Home" && Game.Shows("alice")), Game.Screen);
        // After a restart in the same session, neither the welcome-back popup nor the reward popup
        // appears again.
        Game.Run(2);
        Assert.False(Game.Shows("Welcome back") || Game.Shows("x100"), Game.Screen);
    }

    [Fact]
    public void ForgottenPasswordSendsAMailOrShowsTheServerError()
    {
        Game.Start();
        Assert.True(Game.Until(OnLogin));
        // The text after the space is passed as the argument. A known nickname gets the mail, an
        // unknown one gets the server's error text.
        Game.Call("ServerMng.ForgotPassword alice");
        Assert.True(Game.Until(() => Game.Shows("Mail sent!")), Game.Screen);
        Game.Call("ServerMng.ForgotPassword nobody");
        Assert.True(Game.Until(() => Game.Shows("No account matches this nickname or e-mail")), Game.Screen);
    }

    [Fact]
    public void LogoutAndAnotherDeviceReturnToLogin()
    {
        Game.StartAsNewPlayer();
        Game.Run(3);
        Game.Call("ServerMng.Logout");
        Assert.True(Game.Until(OnLogin));
        // Logout removes the saved access token and unloads the player.
        Assert.False(SaveHandler.HasValue("ACCESS_TOKEN"));
        Assert.Null(PlayerMng.Instance.Player);

        Game.StartAsNewPlayer();
        var me = Game.Server.State.Players[PlayerMng.Instance.Player.ID];
        Assert.True(Game.Until(() => Game.Server.IsSocketValid(me.Id)));
        Game.Run(3);
        using var other = Game.SocketOf(me.Id); // the same account's socket on another device
        Assert.True(Game.Until(() => { lock (Game.Server.Sockets) return Game.Server.Sockets.Count(s => s.PlayerId == me.Id) == 2; }));
        // With two sockets open for the account, a new socket login sends the client back to Login
        // with the other-device message.
        Game.CallAs(me, "general.loginToSocketServer");
        Assert.True(Game.Until(() => OnLogin() && Game.Shows("Your account is connected on another device")), Game.Screen);
    }

    [Fact]
    public void SocketAnswersPingAndRelogs()
    {
        Game.StartAsNewPlayer();
        int id = PlayerMng.Instance.Player.ID;
        Assert.True(Game.Until(() => Game.Server.IsSocketValid(id)));
        bool sent = false, failed = false;
        // SendString reports through one of its two callbacks. Waiting for either and then
        // asserting sent tells a failure apart from a timeout.
        SocketMng.Instance.SendString("matchmakingstate", () => sent = true, () => failed = true);
        Assert.True(Game.Until(() => sent || failed));
        Assert.True(sent);
        int logins = Game.Server.Log.Count(c => c == "general.loginToSocketServer");
        // The "19:" push makes the client log in to the socket server again, seen as one more
        // loginToSocketServer call, and the socket stays connected.
        Game.Server.PushToPlayer(id, "19:");
        Assert.True(Game.Until(() => Game.Server.Log.Count(c => c == "general.loginToSocketServer") > logins));
        Assert.True(SocketMng.Instance.IsConnected);
    }

    [Fact]
    public void StartTextsComeInTheSystemLanguage()
    {
        // With French as the system language and no saved choice, server texts come in French even
        // before any login.
        Game.Start(language: SystemLanguage.French);
        Assert.True(Game.Until(OnLogin));
        Game.Call("ServerMng.ForgotPassword alice");
        Assert.True(Game.Until(() => Game.Shows("E-mail envoyé !")), Game.Screen);
    }

    [Fact]
    public void SecurityPopupsReturnWhatWasTyped()
    {
        Game.StartAsNewPlayer();
        string code = null, phone = null, password = null;
        TWOFACodeInputView.Instance.Show(c => code = c, null, force: true);
        // OnOk with an empty field shows the prompt instead of calling back. The callback gets the
        // code only once one has been typed.
        TWOFACodeInputView.Instance.OnOk();
        Assert.True(Game.Shows("Please enter the 2FA code you received"));
        TWOFACodeInputView.Instance.GetComponentInChildren<TMPro.TMP_InputField>().text = "123456";
        TWOFACodeInputView.Instance.OnOk();
        Assert.Equal("123456", code);

        PhoneNumberInputView.Instance.Show(p => phone = p, null);
        PhoneNumberInputView.Instance.GetComponentInChildren<TMPro.TMP_InputField>().text = "612345678";
        PhoneNumberInputView.Instance.OnOk();
        // Only the end is checked because a country prefix is put in front of the typed digits.
        Assert.EndsWith("612345678", phone);

        // The callback keeps the password only when the agreement toggle is on. With the toggle
        // set and nothing typed, it receives the empty string, not null.
        PopupsMng.Instance.ShowDeleteAccount((p, agreed) => password = agreed ? p : null, null);
        var popup = Object.FindObjectOfType<DeleteAccountPopupView>();
        popup.GetComponentInChildren<UnityEngine.UI.Toggle>().isOn = true;
        popup.OnYes();
        Assert.Equal("", password);
    }
}
