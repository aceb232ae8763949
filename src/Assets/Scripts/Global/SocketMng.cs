/*
 * Keeps one socket connection to the game server for the current player and turns its text
 * messages into calls on the game's managers and views. Connect starts TryConnect, which opens the
 * socket, sends the player id, starts the periodic RefreshConnectionStatus loop and then polls for
 * incoming strings once per frame, passing each to ReceivedString until isConnected turns false.
 * Liveness is checked by a ping from CheckConnection and a timer in WaitForPong: a missing pong
 * marks the link lost and schedules WaitAndRetryToConnect, whose delay grows between attempts.
 * One-shot callbacks stored in fields let callers act on the next pong, reconnection or failure.
 * Messages that need a server-validated link are held back until command 20 sets isValid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SocketMng : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so the most recently awakened instance is the one other code reaches
    /// through this field.
    /// </summary>
    public static SocketMng Instance;

    /// <summary>
    /// True from a successful connect until Disconnect or a missed pong clears it; TryConnect's
    /// receive loop runs only while it stays true.
    /// </summary>
    private bool isConnected = false;
    public bool IsConnected { get { return isConnected; } }

    /// <summary>
    /// Stops Connect from starting a second TryConnect while one is still opening the socket; it is
    /// cleared once the connect step finishes, whether it failed or not.
    /// </summary>
    private bool isTryingToConnect = false;
    /// <summary>
    /// Read by WaitAndRetryToConnect, where true makes scheduled retries do nothing; ForceReconnect
    /// clears it.
    /// </summary>
    private bool disableAutoConnect = false;
    /// <summary>
    /// Stops RefreshConnectionStatus from sending a new ping while an earlier one is still waiting
    /// for its pong.
    /// </summary>
    private bool isPingRunning = false;
    /// <summary>
    /// Cleared on each ping and set by an incoming pong; WaitForPong reads it once its delay has
    /// passed.
    /// </summary>
    private bool hasReceivedPong = false;

    private WebSocket w;

    /// <summary>
    /// Set to true only by server command 20, and to false when the socket login API call returns
    /// errors; SendString calls with shouldBeValid are dropped while it is false.
    /// </summary>
    private bool isValid = false;

    /// <summary>
    /// Event numbers sent by SendDirectEvent. They match the command numbers handled in
    /// ReceivedString, so EMOTE is sent as 2 and arrives as case 2.
    /// </summary>
    public enum EVENT_TYPE
    {
        EMOTE = 2,
        HOVER_CARD = 5,
        UNHOVER_CARD = 6,
        OPEN_PILLZBOX = 7,
        CLOSE_PILLZBOX = 8,

        ASK_TEAMMATE_HELP = 49,
        SEND_TEAMMATE_TIP = 50,
        SEND_TEAMMATE_EMOTE = 51,
    }

    public void Awake()
    {
        Instance = this;
    }

    public void Connect()
    {
        // Without a player there is no id to send, so nothing happens. The two flags make repeated
        // calls, such as the one on regained focus, harmless while a connection exists or is being
        // opened.
        if (PlayerMng.Instance.Player == null || isTryingToConnect || isConnected)
            return;
        isTryingToConnect = true;
        StartCoroutine(TryConnect());
    }

    public void Disconnect()
    {
        isConnected = false; // required to break out of the while loop on the running TryConnect() coroutine
        Coroutines.SecureStop(ref tryConnectCr);
        Coroutines.SecureStop(ref waitForPongCr);
        isPingRunning = false;
        Coroutines.SecureStop(ref refreshConnectionStatusCr);
    }

    protected void OnApplicationFocus(bool focus)
    {
        if (focus) // due to the heartbeat not being reliable, let's set the status ourselves when focus is back
        {
            // Matchmaking states are requested only outside battles, in the same way as in
            // RefreshConnectionStatus.
            if (isConnected && !BattleMng.Instance.IsInActiveBattle() && !TeamBattleMng.Instance.IsInTeamBattle())
            {
                SendString("matchmakingstate", false);
                SendString("teammatchmakingstate", false);
            }
            
            Debug.Log("[Socket] Focus is back, checking if reconnect needed...");
            waitBeforeReconnect = 1.0f; // reset this so it's not too slow after a pause
            Connect(); // We try to instantly reconnect, this will have no effect if we're already connected
        }
    }

    Coroutine refreshConnectionStatusCr;
    /// <summary>
    /// Runs after each successful connection. After a 5 s delay it loops roughly every 10 s: if the
    /// link is gone it schedules a retry and ends; otherwise it pings, unless a ping is already
    /// pending, and twice asks for both matchmaking states when no battle is active.
    /// </summary>
    IEnumerator RefreshConnectionStatus()
    {
        yield return new WaitForSeconds(5.0f);
        // The loop also stops when this component's GameObject is deactivated.
        while (gameObject.activeSelf)
        {
            if (!isConnected)
            {
                Debug.LogWarning("[Socket] Error while connecting to server, retrying in a few seconds !");
                // This loop ends here; the next successful TryConnect starts a new one.
                StartCoroutine(WaitAndRetryToConnect());
                yield break;
            }

            if (!isPingRunning)
            {
                CheckConnection();
            }

            yield return new WaitForSeconds(5.0f);
            if (!BattleMng.Instance.IsInActiveBattle() && !TeamBattleMng.Instance.IsInTeamBattle())
            {
                SendString("matchmakingstate", false);
                SendString("teammatchmakingstate", false);
            }

            yield return new WaitForSeconds(5.0f);
            if(!BattleMng.Instance.IsInActiveBattle() && !TeamBattleMng.Instance.IsInTeamBattle())
            {
                SendString("matchmakingstate", false);
                SendString("teammatchmakingstate", false);
            }
        }
    }

    /// <summary>
    /// The default timeout is 5 s; ForceCheckConnection passes 0.5 or 1 s. When the socket is not
    /// connected, SendString drops the ping, so the timer runs out and the failure path runs.
    /// </summary>
    public void CheckConnection(float waitTime = 5.0f)
    {
        isPingRunning = true;
        hasReceivedPong = false;
        SendString("ping", false);
        // Kept in waitForPongCr so that ReceivedString can stop this timer when the pong arrives.
        Coroutines.SecureStart(WaitForPong(waitTime), ref waitForPongCr);
    }

    Coroutine waitForPongCr;
    IEnumerator WaitForPong(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        if (hasReceivedPong)
            yield break;

        // The failure callback runs once and both callbacks of the pair are cleared, so a late
        // pong cannot also run the success callback.
        if (onConnectionCheckFailed != null)
        {
            onConnectionCheckFailed();
            onConnectionCheckFailed = null;
            onConnectionChecked = null;
        }

        Debug.Log("[Socket] Disconnected from server, pong not received");
        // Clearing isConnected also ends TryConnect's receive loop, which then closes w.
        isConnected = false; // pong has not been received, consider the user as disconnected
        isPingRunning = false; 
        StartCoroutine(WaitAndRetryToConnect());
    }

    /// <summary>
    /// Called by TryConnect for every received string. A bare "ping" or "pong" is the heartbeat;
    /// anything else is read as "command:value".
    /// </summary>
    public void ReceivedString(string msg)
    {
        if (msg.Equals("ping"))
        {
            SendString("pong", false);
        }
        else if (msg.Equals("pong"))
        {
            hasReceivedPong = true;
            isPingRunning = false;
            Coroutines.SecureStop(ref waitForPongCr);
            waitBeforeReconnect = 1.0f; // reset this so it's not too slow after a successful reconnect
            // A pong also completes a pending callback SendString request and any
            // ForceCheckConnection request; each pair is cleared after one use.
            if (onConnectionChecked != null)
            {
                onConnectionChecked();
                onConnectionChecked = null;
                onConnectionCheckFailed = null;
            }
            if (onReconnectSuccess != null)
            {
                onReconnectSuccess();
                onReconnectSuccess = null;
                onReconnectFailed = null;
            }
        }
        else
        {
            // print the received data
            Debug.Log("[Socket] Received data : " + msg);

            // get the command from the received data
            string[] split = msg.Split(new char[] { ':' }, 2);
            // The split keeps at most two parts, so commandValue holds everything after the first
            // colon. For "15:queued:2", command is 15, commandValue is "queued:2" and value ends
            // up 0, because int.TryParse writes 0 to its out argument when parsing fails.
            int command = -1;
            int value = -1;
            string commandValue = "";
            // A non-numeric or empty command prefix parses as 0, which no case handles, so such a
            // message is only logged.
            int.TryParse(split[0], out command);
            if (split.Length > 1)
            {
                int.TryParse(split[1], out value);
                commandValue = split[1];
            }

            switch (command)
            {
                // 1 - Battle canceled
                case 1:
                    StatusHandler.ForceStatusInBattle();
                    Debug.Log("Should ACK !"); // if status 2, set to BI and ack
                    // The ack is sent without requiring validation, so it goes out even before
                    // command 20 has arrived.
                    SendString("ack");
                    Debug.Log("Has Ack !"); // Log ack in case it hangs after
                    break;
                // 2 - Emote
                case 2:
                    if (BattleScene.Instance != null && BattleMng.Instance.CurrentBattle != null)
                    {
                        // value is cast to an emote id; a non-numeric value becomes 0.
                        BattleScene.Instance.OpponentInBattleUI.EmotesUI.ShowEmote((EmotesConfig.EMOTE)value, BattleMng.Instance.CurrentBattle.Opponent);
                    }
                    break;
                // 3 - Refreshed player data
                case 3:
                    // Commands 3 and 4 are accepted and ignored.
                    break;
                // 4 - Refreshed player currencies
                case 4:
                    break;
                // 5 - Send card target
                case 5:
                    if (BattleScene.Instance != null)
                        BattleScene.Instance.EnableCardHoverEffect(true, value);
                    break;
                // 6 - Send card target ended
                case 6:
                    if (BattleScene.Instance != null)
                        BattleScene.Instance.EnableCardHoverEffect(false, value);
                    break;
                // 7 - Open pillzbox
                case 7:
                    if (BattleScene.Instance != null && BattleMng.Instance.CurrentBattle != null)
                    {
                        BattleScene.Instance.EnableCardPillzingEffect(true, value);
                        // Show pillz emote also
                        BattleScene.Instance.OpponentInBattleUI.EmotesUI.ShowEmote(EmotesConfig.EMOTE.PILLZ, BattleMng.Instance.CurrentBattle.Opponent);
                    }
                    break;
                // 8 - Close pillzbox
                case 8:
                    if (BattleScene.Instance != null)
                    {
                        BattleScene.Instance.EnableCardPillzingEffect(false, value);
                        // Hide pillz emote also
                        BattleScene.Instance.OpponentInBattleUI.EmotesUI.HideEmote();
                    }
                    break;
                // 9 - Send unread direct messages
                case 9:
                    if (NotificationsMng.Instance != null)
                        NotificationsMng.Instance.SetUnreadNotifications(value);
                    break;
                // 10 - Send unread club messages
                case 10:
                    if (NotificationsMng.Instance != null)
                        NotificationsMng.Instance.SetUnreadMessages(value);
                    break;
                // 11 - Missions progress updated
                case 11:
                    if (MissionsProgressMng.Instance != null)
                    {
                        MissionsProgressMng.Instance.LoadMissionsProgress();
                    }

                    if (HomeScene.Instance != null && HomeScene.Instance.HomeView.isActiveAndEnabled)
                    {
                        HomeScene.Instance.HomeView.RefreshNotificationsIcons();
                    }

                    if (HomeScene.Instance != null && HomeScene.Instance.MissionsView.isActiveAndEnabled)
                    {
                        HomeScene.Instance.MissionsView.RefreshSeasonNotification();
                    }
                    break;
                // 12 - Account connected on another device/application
                case 12:
                    Debug.Log("Account connected on another app");
                    // Another session now uses the account, so a popup is shown and ServerMng logs
                    // the player out.
                    GenericPopupView.Instance.Show(T._("Disconnected"), T._("Your account is connected on another device"));
                    ServerMng.Instance.Logout();
                    break;
                // 13 - Receive that we're offline from the server
                case 13:
                    MatchmakingMng.Instance.IsOnline = false;
                    break;
                // 14 - Receive that we're online from the server
                case 14:
                    MatchmakingMng.Instance.IsOnline = true;
                    break;
                // 15 - Received matchmaking state
                case 15:
                    MatchmakingView.Instance.SetMatchmaking(commandValue);
                    break;
                // 16 - An opponent has been found (server waits for an ack before creating a battle)
                case 16:
                    MatchmakingMng.Instance.FoundOpponent(value);
                    break;
                // 17 - A battle is about to start, get ready
                case 17:
                    MatchmakingMng.Instance.BattleID = value;
                    StatusHandler.GetStatusNow();
                    // A BattleID of 0, which is also what a non-numeric value produces, leaves the
                    // queue state and challenge popup as they are.
                    if (MatchmakingMng.Instance.BattleID != 0)
                    {
                        MatchmakingMng.Instance.SetInQueue(false);
                        MatchmakingMng.Instance.HideChallengePopup();
                    }
                    break;
                // 18 - "Can't enter matchmaking, can't find database", a.k.a that we're already in matchmaking
                case 18:
                    MatchmakingMng.Instance.SetInQueue(false);
                    break;
                // 19 - Server needs id to check validity
                case 19:
                    // The server asks for proof of identity; the API result is handled in
                    // OnConnectionValidated.
                    ValidateConnection();
                    break;
                // 20 - Has reloggued successfully
                case 20:
                    // From here on, SendString calls with shouldBeValid, including every
                    // SendDirectEvent, are sent.
                    isValid = true;
                    // isReconnected is set by WaitAndRetryToConnect, so only a validation that
                    // follows a retry refreshes the status.
                    if (isReconnected)
                    {
                        StatusHandler.GetStatusNow(); // Maybe we're currently in a battle (thus matchmaking state is cancelled and we might see a "you've been disconnected" message)
                        isReconnected = false;
                    }
                    // This also covers the case `socketmanagerror:already_online` because it's the same command(relog)
                    if (onReconnectSuccess != null)
                    {
                        onReconnectSuccess();
                        onReconnectSuccess = null;
                        onReconnectFailed = null;
                    }
                    // Both matchmaking states are requested right after validation.
                    SendString("matchmakingstate", false);
                    SendString("teammatchmakingstate", false);
                    break;
                // 21 - Receive Player Club Chat Available
                case 21:
                    SettingsButtonsView.Instance.ClubChatAvailable = true;
                    break;
                // 22 - Receive Player Club Chat Not Available
                case 22:
                    SettingsButtonsView.Instance.ClubChatAvailable = false;
                    break;
                // 23 - Receive Club Chat Message
                case 23:
                    ClubChatMng.Instance.AppendMessage(commandValue);
                    break;
                // 24 - Receive Club System Message
                case 24:
                    ClubChatMng.Instance.AppendSystemMessage(commandValue);
                    break;
                // 29 - Receive a challenge from a player
                case 29:
                    // Expected as "id:name:base64text". Fewer than three parts or a non-numeric id
                    // drops the challenge, and so does invalid base64 in the third part, through
                    // the FormatException catch.
                    var splitChallenger = commandValue.Split(':');
                    int challengerID;
                    if (splitChallenger.Length < 3 || !int.TryParse(splitChallenger[0], out challengerID))
                        break;
                    string challengeText;
                    try
                    {
                        challengeText = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(splitChallenger[2]));
                    }
                    catch (FormatException)
                    {
                        break;
                    }
                    MatchmakingMng.Instance.OnReceivedChallengeFromPlayer(challengerID, splitChallenger[1], challengeText);
                    break;
                // 30 - Challenge refused
                case 30:
                    MatchmakingMng.Instance.OnChallengeRefused();
                    break;
                // 34 - Receive player found a path message
                case 34:
                    if (RiftScene.Instance != null)
                    {
                        // Expected as "base64name:rarity"; the rarity integer is cast straight to
                        // the enum without a range check.
                        var pathSplit = commandValue.Split(':');
                        int pathRarity;
                        if (pathSplit.Length < 2 || !int.TryParse(pathSplit[1], out pathRarity))
                            break;
                        RiftScene.Instance.ShowPlayerFoundPathMessage(TextUtils.Base64Decode(pathSplit[0]) + " found a " + RiftConfig.GetPathRarityName((RiftConfig.PATH_RARITIES)pathRarity, false) + " path!");
                    }
                    break;
                // 35 - Cards changed
                case 35:
                    CardsDB.Instance.GetLastCardsDataFromServer(null);
                    break;
                // 36 - Clans changed
                case 36:
                    ClansDB.Instance.GetLastClansDataFromServer(null);
                    break;

                // 37 - New advanced notification
                case 37:
                    if (AdvancedNotificationsView.Instance != null)
                    {
                        // Expected as "type[:base64text]"; without a text part the notification
                        // gets an empty string.
                        var notificationSplit = commandValue.Split(':');
                        int notificationType;
                        if (!int.TryParse(notificationSplit[0], out notificationType))
                            break;
                        AdvancedNotificationsView.Instance.AddNewAdvancedNotification(new AdvancedNotification(notificationType, (notificationSplit.Length > 1) ? TextUtils.Base64Decode(notificationSplit[1]) : ""));
                    }
                    break;

                // Team Battle
                // 38 - Receive that we're not online on the team matchmaking socket server
                case 38:
                    MatchmakingMng.Instance.IsTeamDraftOnline = false;
                    break;
                // 39 - Receive that we're online on the team matchmaking socket server
                case 39:
                    MatchmakingMng.Instance.IsTeamDraftOnline = true;
                    break;
                // 40 - Received team matchmaking state
                case 40:
                    TeamBattleMng.Instance.SetInMatchmakingInfo(true);
                    TeamBattleMatchmakingView.Instance.SetMatchmaking(commandValue);
                    TeamBattleMng.Instance.GetTeamBattleStatus();
                    break;
                // 41 - An team opponents have been found
                case 41:
                    // A colon-separated list of opponent ids; one entry that does not parse drops
                    // the whole list, so no partial team is created.
                    var split1 = commandValue.Split(':');
                    List<int> opponentsIDs = new List<int>();
                    bool opponentsParsed = true;
                    foreach (string strID in split1)
                    {
                        int opponentID;
                        if (!int.TryParse(strID, out opponentID))
                        {
                            opponentsParsed = false;
                            break;
                        }
                        opponentsIDs.Add(opponentID);
                    }
                    if (opponentsParsed)
                        TeamBattleHandler.CreateTeamAndFindOpponents(opponentsIDs, true, null);
                    break;
                // 42 - A team battle is about to start, get ready
                case 42:
                    TeamBattleMng.Instance.SetInMatchmakingInfo(false);
                    TeamBattleMatchmakingView.Instance.StopMatchmaking();
                    TeamBattleMng.Instance.GetTeamBattleStatus();
                    break;
                // 43 - A team battle is about to start, get ready
                case 43:
                    var split2 = commandValue.Split(':');
                    int teamBattleFirst;
                    int teamBattleSecond;
                    // Both ids must parse before the team battle is created.
                    if (split2.Length < 2 || !int.TryParse(split2[0], out teamBattleFirst) || !int.TryParse(split2[1], out teamBattleSecond))
                        break;
                    TeamBattleHandler.CreateTeamBattle(teamBattleFirst, teamBattleSecond, null);
                    break;
                // 44 - There's already a team battle status
                case 44:
                    TeamBattleMng.Instance.GetTeamBattleStatus();
                    MatchmakingMng.Instance.SetInQueue(false);
                    break;
                // 45 - The team doesn't yet executes the first step of a team battle
                case 45:
                    TeamBattleMng.Instance.GetTeamBattleStatus();
                    break;
                // 46 - The team received a message from one of the teammate stating that the battle began
                case 46:
                    TeamBattleMng.Instance.GetTeamBattleStatus();
                    if (BattleScene.Instance != null)
                        StatusHandler.ForceStatusInBattle();
                    break;
                // 47 - Receive invite from another Team Master
                case 47:
                    var split3 = commandValue.Split(':');
                    int inviteValue;
                    // Needs at least three parts: the first is not used, the second is passed on
                    // as text and the third must be an integer.
                    if (split3.Length < 3 || !int.TryParse(split3[2], out inviteValue))
                        break;
                    TeamBattleMng.Instance.OnTeamInviteReceived(split3[1], inviteValue);
                    break;
                // 48 - Refresh the team battle status
                case 48:
                    TeamBattleMng.Instance.GetTeamBattleStatus();
                    break;
                // 49 - Receive the teammate message of an active teammate needing help
                case 49:
                    if (BattleScene.Instance != null)
                        BattleScene.Instance.TeamMateInBattleUI.ShowNeedHelp();
                    break;
                // 50 - Receive a team battle tip from a teammate (while in battle)
                case 50:
                    if (BattleScene.Instance != null)
                        BattleScene.Instance.CardInBattleZoomedUI.TeamBattleTipUI.OnReceiveTip(commandValue);
                    break;
                // 51 - Receive a team emote from a teammate (while in battle or team battle matchmaking/try pick)
                case 51:
                    // The teammate emote goes to the view that matches the team's phase. With no
                    // TeamBattle yet it is matchmaking, bans or picks use the picks-and-bans view,
                    // and battles use the in-battle UI if the scene is loaded; any other step
                    // shows nothing.
                    if (TeamBattleMng.Instance.CurrentTeam != null)
                    {
                        if (TeamBattleMng.Instance.CurrentTeam.TeamBattle == null) // Matchmaking phase
                            TeamBattleMatchmakingView.Instance.TeamEmotesUI.ShowEmote((EmotesConfig.EMOTE)value, true);
                        else if (TeamBattleMng.Instance.CurrentTeam.TeamBattle.Step == TeamBattleConfig.STEP_BANS || TeamBattleMng.Instance.CurrentTeam.TeamBattle.Step == TeamBattleConfig.STEP_PICKS) // Try Phase
                            TeamBattlePicksAndBansView.Instance.TeamEmotesUI.ShowEmote((EmotesConfig.EMOTE)value, true);
                        else if(TeamBattleMng.Instance.CurrentTeam.TeamBattle.Step == TeamBattleConfig.STEP_BATTLES)
                        {
                            if (BattleScene.Instance != null)
                            {
                                BattleScene.Instance.TeamMateInBattleUI.TeamEmotesUI.ShowEmote((EmotesConfig.EMOTE)value, true, true);
                            }
                        }
                    }
                    break;
                // 52 - Refresh Craft bounce
                case 52:
                    // The home craft bounce is refreshed only after the recipe refresh calls back,
                    // and only if the home view is active then.
                    CauldronView.Instance.RefreshCurrentRecipe(() =>
                    {
                        if (HomeScene.Instance != null && HomeScene.Instance.HomeView.isActiveAndEnabled)
                        {
                            HomeScene.Instance.HomeView.RefreshCraftBounce();
                        }
                    });
                    break;
                // 53 - Solo Matchmaking cancel succeed
                case 53:
                    MatchmakingView.Instance.ShowAsCancelingMM();
                    break;
                // 54 - Team Battle Matchmaking cancel succeed
                case 54:
                    TeamBattleMatchmakingView.Instance.ShowAsCancelingMM();
                    break;
                // 56 - Attempt to refresh left up ranking
                case 56:
                    // Commands 56 and 57 do the same thing.
                    if (BattleScene.Instance != null)
                        BattleScene.Instance.RefreshLeftRanking();
                    break;
                // 57 - Refresh left up ranking
                case 57:
                    if (BattleScene.Instance != null)
                        BattleScene.Instance.RefreshLeftRanking();
                    break;
                // Unknown commands, including the 0 produced by an unparseable prefix, are
                // ignored.
                default:
                    break;
            }
        }
    }
    
    /// <summary>
    /// Clears the auto-connect block and connects only if not already connected; Connect's own
    /// guards cover an attempt that is already in progress.
    /// </summary>
    void ForceReconnect()
    {
        disableAutoConnect = false;
        if (!IsConnected)
        {
            Debug.Log("[Socket] Force reconnect to server");
            Connect();
        }
    }

    Coroutine tryConnectCr;
    IEnumerator TryConnect()
    {
        // A new socket object is created for each attempt and assigned to w before the wait for
        // the player.
        w = new WebSocket(new Uri(ServerConfig.SOCKET_HOST));

        // Polls every 0.1 s until a player exists; Connect has already checked this, so the wait
        // normally ends at once.
        while (PlayerMng.Instance.Player == null)
            yield return new WaitForSeconds(0.1f);

        Debug.Log("[Socket] Connecting to server...");
        // Waits for the connect coroutine to finish; success or failure is then read from w.error.
        yield return StartCoroutine(w.Connect());

        isTryingToConnect = false;

        if (w.error != null)
        {
            Debug.Log("[Socket] Error while connecting to server, retrying in a few seconds !");
            isConnected = false;
            // reconnectLeft starts at 2 and is set back to 2 only by ForceCheckConnection, so
            // onReconnectFailed runs on the second failed attempt after that call. Retries
            // continue in either case.
            reconnectLeft--;
            if (reconnectLeft <= 0 && onReconnectFailed != null)
            {
                onReconnectFailed();
                onReconnectFailed = null;
                onReconnectSuccess = null;
            }
            StartCoroutine(WaitAndRetryToConnect());
            yield break;
        }

        Debug.Log("[Socket] Successfully connected to server !");
        isConnected = true;

        // Safety when bugs happen
        if (PlayerMng.Instance.Player == null)
        {
            StartCoroutine(WaitAndRetryToConnect());
            yield break;
        }
        // Sent with shouldBeValid false so it goes out before the server has validated the link,
        // for example "id_player:1234".
        SendString("id_player:"+ PlayerMng.Instance.Player.ID.ToString(), false);//used to link socket with player

        // Kept in refreshConnectionStatusCr so that Disconnect can stop it.
        Coroutines.SecureStart(RefreshConnectionStatus(), ref refreshConnectionStatusCr);

        // Polls once per frame and skips a null result. The loop ends when isConnected is cleared
        // by Disconnect or a missed pong, when the player goes away, or when w reports an error.
        while (isConnected && PlayerMng.Instance.Player != null)
        {
            string s = w.RecvString();
            if (s != null)
            {
                ReceivedString(s);
            }
            if (w.error != null)
            {
                Debug.Log("[Socket] An error has occured while receiving data from server");
                Debug.Log("[Socket] Error : " + w.error);
                break;
            }
            yield return 0;
        }
        // Closes w however the loop ended. After an error break isConnected is still true, so the
        // loss is detected by the next ping that gets no answer.
        w.Close();
    }

    /// <summary>
    /// Retry delay in seconds, doubled after each wait while it is under 10. From 1, the waits are
    /// 1, 2, 4, 8, 16, 16 and so on. A pong or regained focus sets it back to 1;
    /// ForceCheckConnection sets it to 0.1, which gives 0.1, 0.2 and so on up to 6.4, 12.8, after
    /// which it stays at 12.8.
    /// </summary>
    float waitBeforeReconnect = 1.0f;
    /// <summary>
    /// Failed connect attempts left before onReconnectFailed runs.
    /// </summary>
    int reconnectLeft = 2;
    IEnumerator WaitAndRetryToConnect()
    {
        yield return new WaitForSeconds(waitBeforeReconnect);
        if (waitBeforeReconnect < 10.0f)
            waitBeforeReconnect *= 2.0f;

        // Checked after the wait, because a connection may have come back in the meantime.
        if (!IsConnected && !disableAutoConnect)
        {
            Debug.Log("[Socket] Retrying to connect to the server !");
            // Marks the next command 20 as following a reconnection, so that it refreshes the
            // player status.
            isReconnected = true;
            Connect();
        }
    }

    void ValidateConnection()
    {
        // Only an error result changes anything; on success isValid stays as it was.
        API.DoSingleApiCall(new APICall("general.loginToSocketServer", null, OnConnectionValidated));
    }
    void OnConnectionValidated(Data data, ErrorsData errors)
    {
        if (errors != null && errors.HasErrors())
        {
            Debug.Log("[Socket] Can't validate socket");
            isValid = false;
            return;
        }
    }

    /// Send an event to the targetClientID directly
    public void SendDirectEvent(long targetID, EVENT_TYPE type, string value, string battleID = "")
    {
        // Requires a connected socket. The message is also sent with shouldBeValid, so it is
        // dropped until command 20 has arrived.
        if (!isConnected || w == null)
        {
            Debug.Log("You're trying to send a direct socket event without a connected socket");
            return;
        }

        // Built as "toclient:<target>:<type>[:value][:battleID]"; targetID 42, EMOTE and value "3"
        // give "toclient:42:2:3". An empty value or battleID leaves its part out, so with an empty
        // value the battle id takes the value's place. Neither string may be null.
        string send = "";
        send += "toclient:";// to client cmd
        send += targetID.ToString();// target client id
        send += ":" + Convert.ToInt32(type).ToString(); // the event type

        if (value.Length > 0)
            send += ":" + value; // and its value
        if (battleID.Length > 0)
            send += ":" + battleID; // Specify a battle ID if we have one

        SendString(send, true);
    }

    /// <summary>
    /// Only one pending pair exists at a time; it is set by the callback SendString and both are
    /// cleared when either one fires.
    /// </summary>
    System.Action onConnectionChecked;
    System.Action onConnectionCheckFailed;
    /// <summary>
    /// Delays the send until the next pong proves the link; the message is then sent without
    /// requiring validation and onSent runs, while a missed pong runs onSentFailed instead. A
    /// second call before the pong replaces the first pair, so the earlier message is never sent.
    /// </summary>
    public void SendString(string s, System.Action onSent, System.Action onSentFailed)
    {
        onConnectionChecked = () => {
            SendString(s, false);
            onSent();
        };
        onConnectionCheckFailed = onSentFailed;
        CheckConnection();
    }

    bool isReconnected = false;
    /// <summary>
    /// Set by ForceCheckConnection. The success callback runs on a pong or on command 20; the
    /// failure callback runs only when reconnectLeft runs out in TryConnect, not on a missed pong.
    /// </summary>
    System.Action onReconnectSuccess;
    System.Action onReconnectFailed;
    /// <summary>
    /// Shortens the pong timeout to 0.5 or 1 s and the retry delay to 0.1 s, and allows two more
    /// connect attempts before the failure callback runs.
    /// </summary>
    public void ForceCheckConnection(System.Action onReconnect, System.Action onReconnectFail, bool veryFast)
    {
        onReconnectSuccess = onReconnect;
        onReconnectFailed = onReconnectFail;
        waitBeforeReconnect = 0.1f;
        reconnectLeft = 2;
        CheckConnection((veryFast) ? 0.5f : 1.0f);
    }

    /// <summary>
    /// Drops the message with a log when not connected, or when shouldBeValid is set and the link
    /// is not yet validated.
    /// </summary>
    public void SendString(string toSend, bool shouldBeValid = false)
    {
        if (!isConnected)
        {
            Debug.Log("[Socket] You're trying to send a message without an active connection");
            return;
        }
        if (shouldBeValid && !isValid)
        {
            Debug.Log("[Socket] You're trying to send a message without an active connection");
            return;
        }

        w.SendString(toSend);
    }
}
