/*
 * Runs the client's connection and authentication flow against the game server through
 * API.DoSingleApiCall. Connect checks the server status and version, or skips that check in dev
 * builds, and then FinishConnect picks a path from saved tokens. With an access token it starts a
 * session. With only a request token it opens the login scene, and with neither it fetches a
 * request token first. Login, registration and token callbacks all lead to AskForAccessToken and
 * then StartSession. StartSession loads config, the player and base data in a fixed order before
 * the home scene or tutorial opens. Every token is applied to both OAuth holders, and Logout
 * clears state and restarts Connect.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Networking;

public class ServerMng : MonoBehaviour
{
    public static ServerMng Instance;

    /// <summary>
    /// Both holders start from the consumer credentials and receive the same request or access
    /// tokens at every step, so they stay in step. Logout replaces them with fresh instances to
    /// drop all tokens.
    /// </summary>
    private OAuth oAuth = new OAuth(ServerConfig.CONSUMER_KEY, ServerConfig.CONSUMER_SECRET);
    private ClassicOAuth classicOAuth = new ClassicOAuth(ServerConfig.CONSUMER_KEY, ServerConfig.CONSUMER_SECRET);

    /// <summary>
    /// Invoked from the failure paths of CheckWebLogin and AskForAccessToken so the caller can
    /// restore its UI; a null value is skipped.
    /// </summary>
    private Action onLoginFailed;
    public Action OnLoginFailed
    {
        get { return onLoginFailed; }
        set { onLoginFailed = value; }
    }

    public ServerMng()
    {
        Instance = this;
    }

    public OAuth GetOAuth()
    {
        return oAuth;
    }

    public ClassicOAuth GetClassicOAuth()
    {
        return classicOAuth;
    }

    /// <summary>
    /// Entry point of the whole flow; it is also the retry target after request-token errors and
    /// the last step of Logout.
    /// </summary>
    public void Connect()
    {
        CheckVersionAndServerStatus();
    }

    /// <summary>
    /// Saved tokens decide the path. A non-empty access token pair starts a session directly.
    /// Otherwise a saved request token pair leads to the login scene, and with neither pair a new
    /// request token is fetched. A null value and an empty string are treated alike.
    /// </summary>
    public void FinishConnect()
    {
        string accessToken = SaveHandler.GetValue<string>("ACCESS_TOKEN", null);
        string tokenSecret = SaveHandler.GetValue<string>("ACCESS_TOKEN_SECRET", null);

        if (accessToken == null || accessToken == "" || tokenSecret == null || tokenSecret == "")
        {
            string requestToken = SaveHandler.GetValue<string>("REQUEST_TOKEN", null);
            string requestTokenSecret = SaveHandler.GetValue<string>("REQUEST_TOKEN_SECRET", null);

            if (requestToken == null || requestToken == "" || requestTokenSecret == null || requestTokenSecret == "")
            {
                AskForRequestToken();
            }
            else
            {
                oAuth.AddRequestToken(requestToken, requestTokenSecret);
                classicOAuth.AddRequestToken(requestToken, requestTokenSecret);
                ShouldLogin();
            }
        }
        else
        {
            oAuth.AddAccessToken(accessToken, tokenSecret);
            classicOAuth.AddAccessToken(accessToken, tokenSecret);
            StartSession();
        }
    }

    private void AskForRequestToken()
    {
        // The request token is fetched without OAuth signing (useOauth: false), since no token
        // exists yet.
        API.DoSingleApiCall(new APICall("auth.getRequestToken", null, OnRequestTokenReceived, OnRequestTokenError, useOauth: false));
    }

    private void OnRequestTokenReceived(Data data, ErrorsData errors)
    {
        if (errors != null && errors.HasErrors())
        {
            Debug.Log("Request token error");
            // Both the errors-in-response path and the transport-error path retry Connect after 5
            // seconds, which also repeats the status and version check.
            LeanTween.delayedCall(5, Connect);
        }
        else
        {
            oAuth.AddRequestToken(data.Get<string>("oauth_token"), data.Get<string>("oauth_token_secret"));
            classicOAuth.AddRequestToken(data.Get<string>("oauth_token"), data.Get<string>("oauth_token_secret"));
            ShouldLogin();
        }
    }

    private void OnRequestTokenError(string error)
    {
        Debug.Log(error);
        LeanTween.delayedCall(5, Connect);
    }

    /// <summary>
    /// Receives a token string from the web page. The access token is used only when both
    /// oauth_token and oauth_token_secret are present; anything else restarts Connect from the
    /// start.
    /// </summary>
    public void ReceiveTokenFromJS(string token)
    {
        var tokenParser = new OAuthTokenParser();
        tokenParser.SetTokenToParse(token);

        if (tokenParser.HasKey("oauth_token") && tokenParser.HasKey("oauth_token_secret"))
        {
            oAuth.AddAccessToken(tokenParser.GetValue("oauth_token"), tokenParser.GetValue("oauth_token_secret"));
            classicOAuth.AddAccessToken(tokenParser.GetValue("oauth_token"), tokenParser.GetValue("oauth_token_secret"));
            StartSession();
        }
        else
        {
            Connect();
        }
    }

    /// <summary>
    /// Asks the server to authorize the current request token. On success it moves on to
    /// AskForAccessToken; on a response error it shows the first error message and logs out, which
    /// reconnects.
    /// </summary>
    public void CheckWebLogin()
    {
        if (LoginScene.Instance != null)
        {
            LoginScene.Instance.ShowLoader();
        }

        API.DoSingleApiCall(new APICall("auth.authorizeToken", null,
        (data, errors) =>
        {
            if (errors != null && errors.HasErrors())
            {
                // The first error's message is shown when non-empty; otherwise a generic login
                // error is shown.
                GenericPopupView.Instance.Show(T._("Error"), !errors.GetErrors()[0].Message.Equals("") ? errors.GetErrors()[0].Message : T._("An error occured while trying to log-in"));
                Logout();

                if (LoginScene.Instance != null)
                {
                    LoginScene.Instance.HideLoader();
                }

                if (onLoginFailed != null)
                {
                    onLoginFailed();
                }
            }
            else
            {
                // The analytics event is logged before the access token is requested, so it
                // records the authorization step even if the token request fails later.
                FirebaseMng.Instance.LogEvent("entry", "method", "login");

                AskForAccessToken();
            }
        }, (error) =>
        {
            GenericPopupView.Instance.Show(T._("Error"), error);

            if (onLoginFailed != null)
            {
                onLoginFailed();
            }
        }, true));
    }

    private void AskForAccessToken()
    {
        // On a response error the user is told and logged out. A transport error only notifies
        // onLoginFailed and logs, leaving the current tokens in place.
        API.DoSingleApiCall(new APICall("auth.getAccessToken", null,
        (data, errors) =>
        {
            if (errors != null && errors.HasErrors())
            {
                GenericPopupView.Instance.Show(T._("Error"), T._("An error occured while trying to log-in, please try again"));

                if (onLoginFailed != null)
                {
                    onLoginFailed();
                }

                Logout();

                if (LoginScene.Instance != null)
                {
                    LoginScene.Instance.HideLoader();
                }
            }
            else
            {
                // The returned pair becomes the access token in both holders before the session
                // starts.
                oAuth.AddAccessToken(data.Get<string>("oauth_token"), data.Get<string>("oauth_token_secret"));
                classicOAuth.AddAccessToken(data.Get<string>("oauth_token"), data.Get<string>("oauth_token_secret"));

                StartSession();
            }
        }, (error) =>
        {
            if (onLoginFailed != null)
            {
                onLoginFailed();
            }
            
            Debug.Log(error);
        }, false));
    }

    private void ShouldLogin()
    {
        // Login needs user interaction, so this only opens the login scene; CheckWebLogin or
        // ReceiveTokenFromJS continue from there.
        ScenesMng.Instance.ShowLogin();
    }

    private void StartSession()
    {
        // The session starts by fetching general config unsigned; the player is loaded only after
        // that succeeds.
        API.DoSingleApiCall(new APICall("general.config", null, OnClientParamsReceived, OnClientParamsError, useOauth: false));
    }

    private void OnClientParamsReceived(Data data, ErrorsData errors)
    {
        if (errors != null && errors.HasErrors())
        {
            Debug.Log("An error occured while receiving client params");
            // A config failure logs out, which clears the tokens and runs Connect again.
            Logout();
        }
        else
        {
            GameMng.Instance.SetParams(data);
            // IsConnected is set before LoadPlayer, and LoadBaseData runs from LoadPlayer's
            // callback.
            PlayerMng.Instance.IsConnected = true;
            PlayerMng.Instance.LoadPlayer(gameObject, LoadBaseData);
        }
    }

    private void OnClientParamsError(string error)
    {
        Debug.Log(error);
        Logout();
    }

    /// <summary>
    /// Each load runs in the previous one's callback, so the order is fixed: clans, then all cards,
    /// then rift infos, then asset bundles. The progress bar reads 0.1 at the start, 0.3 after
    /// clans and 0.85 after rift infos. The loading view is hidden just before OnSessionStarted.
    /// </summary>
    private void LoadBaseData()
    {
        ShopMng.Instance.InitPurchaseManager();

        if (LoginScene.Instance != null)
        {
            LoginScene.Instance.HideLoader();
        }

        FirstLoadingView.Instance.Show();
        FirstLoadingView.Instance.SetLoadingInfos(T._("Studying in the Skeelz academy"), 0.1f);

        ClansMng.Instance.LoadClans(() =>
        {
            FirstLoadingView.Instance.SetLoadingInfos(T._("Climbing Mount Glatz"), 0.3f);

            CollectionHandler.GetAllCards(() =>
            {
                RiftMng.Instance.LoadInfos(() =>
                {
                    FirstLoadingView.Instance.SetLoadingInfos(T._("Opening portals to the rift"), 0.85f);

                    // There is a 0.1 second pause after the 0.85 progress update before asset
                    // bundles start loading.
                    LeanTween.delayedCall(0.1f, () =>
                    {
                        AssetBundlesHandler.TryLoadingAssetBundles(() =>
                        {
                            FirstLoadingView.Instance.Hide();
                            OnSessionStarted();
                        }, isStart: true);
                    });
                });
            });
        });
    }

    /// <summary>
    /// The socket connects first. The fight tutorial then runs if the onboarding fight is not done;
    /// otherwise the home scene opens.
    /// </summary>
    private void OnSessionStarted()
    {
        SocketMng.Instance.Connect();

        if (!OnboardingMng.Instance.Onboarding.IsFightDone)
        {
            OnboardingMng.Instance.FightTutorial();
        }
        else
        {
            ScenesMng.Instance.ShowHome();
        }
    }

    /// <summary>
    /// Removes the four saved token keys, replaces both OAuth holders and resets player, battle,
    /// tutorial, clan and card state. It always ends by calling Connect, so logging out restarts
    /// the flow at the status check. Collections are cleared only when already created, so this
    /// also works before the data is loaded.
    /// </summary>
    public void Logout()
    {
        SaveHandler.RemoveValue("REQUEST_TOKEN");
        SaveHandler.RemoveValue("REQUEST_TOKEN_SECRET");
        SaveHandler.RemoveValue("ACCESS_TOKEN");
        SaveHandler.RemoveValue("ACCESS_TOKEN_SECRET");

        oAuth = new OAuth(ServerConfig.CONSUMER_KEY, ServerConfig.CONSUMER_SECRET);
        classicOAuth = new ClassicOAuth(ServerConfig.CONSUMER_KEY, ServerConfig.CONSUMER_SECRET);

        BattleRulesMng.Instance.BattleRules.Clear();

        PlayerMng.Instance.Player = null;
        PlayerMng.Instance.IsConnected = false;
        PlayerMng.Instance.LoginRewards = null;

        SettingsButtonsView.Instance.ClubChatAvailable = false;

        SocketMng.Instance.Disconnect();

        BattleMng.Instance.CurrentBattle = null;
        MatchmakingMng.Instance.BattleID = 0;

        TutorialView.Instance.ResetTutorial();

        if (ClansMng.Instance.Clans != null)
        {
            ClansMng.Instance.Clans.Clear();
        }

        if (ClansDB.Instance.ClansData != null)
        {
            ClansDB.Instance.ClansData.Clear();
        }

        if (CardsDB.Instance.CardsData != null)
        {
            CardsDB.Instance.CardsData.Clear();
        }

        if (CardsDB.Instance.CollectionCards != null)
        {
            CardsDB.Instance.CollectionCards.Clear();
        }

        Connect();
    }

    /// <summary>
    /// A request error logs out; otherwise the flow moves on to the access token step.
    /// </summary>
    private void HandleLoginResult(UnityWebRequest request)
    {
        if (request.error != null)
        {
            Logout();
        }
        else
        {
            AskForAccessToken();
        }
    }

    /// <summary>
    /// Posts the registration fields with the password Base64-encoded and encoded set to true.
    /// Success follows the same AskForAccessToken path as a web login. A response error shows the
    /// first error message, logs out and calls onRegisterFailed.
    /// </summary>
    public void Register(Action onRegisterFailed)
    {
        string command = "auth.register";
        Dictionary<string, object> postData = new Dictionary<string, object>();
        postData.Add("nicknameOrEmail", "");
        postData.Add("password", TextUtils.Base64Encode(""));
        postData.Add("email", "");
        postData.Add("encoded", true);

        API.DoSingleApiCall(new APICall(command, postData,
        (data, errors) =>
        {
            if (errors != null && errors.HasErrors())
            {
                GenericPopupView.Instance.Show(T._("Error"), !errors.GetErrors()[0].Message.Equals("") ? errors.GetErrors()[0].Message : T._("An error occured while trying to register"));

                Logout();

                if (onRegisterFailed != null)
                {
                    onRegisterFailed();
                }
            }
            else
            {
                FirebaseMng.Instance.LogEvent("entry", "method", "new_account");

                AskForAccessToken();
            }
        }, (error) =>
        {
            GenericPopupView.Instance.Show("Error", error);

            if (onRegisterFailed != null)
            {
                onRegisterFailed();
            }
        }, true));
    }

    /// <summary>
    /// Dev builds skip the status page and go straight to FinishConnect; other builds fetch the
    /// status page in a coroutine.
    /// </summary>
    public void CheckVersionAndServerStatus()
    {
        if (ServerConfig.IsDevBuild())
        {
            FinishConnect();
        }
        else
        {
            StartCoroutine(GetStatusWebPage());
        }
    }

    private IEnumerator GetStatusWebPage()
    {
        UnityWebRequest request = UnityWebRequest.Get(ServerConfig.STATUS_URL);

        yield return request.SendWebRequest();

        // A transport error shows a popup whose buttons retry the whole check or quit the app.
        if (!string.IsNullOrEmpty(request.error))
        {
            GenericPopupView.Instance.Show(T._("Error"), T._("Can't connect to server, check your internet access and your firewall.\n Error code : {0}",
                request.error), CheckVersionAndServerStatus, Application.Quit);
            yield break;
        }
        else
        {
            Dictionary<string, object> data = Json.Deserialize(request.downloadHandler.text) as Dictionary<string, object>;

            // A body that does not parse to a JSON object shows the same popup with the HTTP
            // response code instead of the error text.
            if (data == null)
            {
                GenericPopupView.Instance.Show(T._("Error"), T._("Can't connect to server, check your internet access and your firewall.\n Error code : {0}",
                    request.responseCode.ToString()), CheckVersionAndServerStatus, Application.Quit);
                yield break;
            }

            // The maintenance flag is compared as a lowercased string, so true, "true" and "TRUE"
            // all count.
            if (data.ContainsKey("maintenance") && data["maintenance"].ToString().ToLower().Equals("true"))
            {
                string time = "Unknown";

                if (data.ContainsKey("endTimestamp"))
                {
                    // endTimestamp is seconds since the Unix epoch. For example, 3600 gives 01:00
                    // UTC on 1 January 1970, then ToLocalTime shifts it to the device's zone. If
                    // the key is absent, the popup shows "Unknown".
                    System.DateTime dt = new System.DateTime(1970, 1, 1, 0, 0, 0, 0);
                    dt = dt.AddSeconds((long)Convert.ToInt64(data["endTimestamp"]));
                    dt = dt.ToLocalTime();

                    time = dt.ToString();
                }

                GenericPopupView.Instance.Show(T._("Error"), T._("Servers are currently unavailable, estimated reopening :\n{0}", time), CheckVersionAndServerStatus, Application.Quit);
            }
            else
            {
                CheckStatus(data);
            }
        }
    }

    /// <summary>
    /// Reads the required version under the "ur_windows" key and compares it with
    /// GameConfig.GAME_VERSION. An equal or newer client continues to FinishConnect; an older one
    /// gets a popup offering the store page or quitting.
    /// </summary>
    public void CheckStatus(Dictionary<string, object> status)
    {
        string type = "ur_windows";

        Debug.Log("VersionType : " + type);
        string version = status[type] as string;
        Debug.Log("Versions : " + version + " / " + GameConfig.GAME_VERSION);

        if (IsLatestOrBetterVersion(version))
        {
            FinishConnect();
        }
        else
        {
            GenericPopupView.Instance.Show(T._("Update"),
            T._("A new version of Urban Rivals is available !\nYou have to update your application to play."),
            RedirectToStore, Application.Quit);
        }
    }

    /// <summary>
    /// Compares major, minor and patch numerically, padding a two-part version with ".0". For
    /// example, client "2.10" becomes 2.10.0, and against server "2.9.5" the majors tie and 10 &gt;
    /// 9 gives true. Client "2.9.4" against "2.9.5" ties on major and minor but 4 &lt; 5 gives
    /// false. A non-numeric part makes Convert.ToInt32 throw.
    /// </summary>
    public bool IsLatestOrBetterVersion(string version)
    {
        string[] clientVersion = GameConfig.GAME_VERSION.Split('.');
        string[] serverVersion = version.Split('.');

        if (clientVersion.Length < 3)
        {
            clientVersion = (GameConfig.GAME_VERSION + ".0").Split('.');
        }

        if (serverVersion.Length < 3)
        {
            serverVersion = (version + ".0").Split('.');
        }

        if (Convert.ToInt32(clientVersion[0]) > Convert.ToInt32(serverVersion[0]))
        {
            return true;
        }
        else if (Convert.ToInt32(clientVersion[0]) == Convert.ToInt32(serverVersion[0]))
        {
            if (Convert.ToInt32(clientVersion[1]) > Convert.ToInt32(serverVersion[1]))
            {
                return true;
            }
            else if (Convert.ToInt32(clientVersion[1]) == Convert.ToInt32(serverVersion[1]) &&
                Convert.ToInt32(clientVersion[2]) >= Convert.ToInt32(serverVersion[2]))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Opens the download page in the system browser and then quits, since an outdated client
    /// cannot continue.
    /// </summary>
    public void RedirectToStore()
    {
        Debug.Log("Redirecting...");
        Application.OpenURL("https://www.cardgame.example/game/play/");
        Application.Quit();
    }

    /// <summary>
    /// Sends the nickname or email for a password reset and shows either the mail-sent notice or
    /// the first server error message. No login state is changed.
    /// </summary>
    public void ForgotPassword(string user)
    {
        string command = "auth.forgottenPassword";
        Dictionary<string, object> postData = new Dictionary<string, object>();
        postData.Add("nicknameOrEmail", user);

        API.DoSingleApiCall(new APICall(command, postData,
        (data, errors) =>
        {
            if (errors != null && errors.HasErrors())
            {
                GenericPopupView.Instance.Show(T._("Error"), !errors.GetErrors()[0].Message.Equals("") ? errors.GetErrors()[0].Message : T._("An error occured while trying to log-in"));
            }
            else
            {
                GenericPopupView.Instance.Show(T._("Mail sent!"), T._("We've sent an e-mail to the mail address associated with this account, follow the instructions inside to reset your password."));
            }
        }, (error) =>
        {
            GenericPopupView.Instance.Show(T._("Error"), error);
        }, true));
    }
}
