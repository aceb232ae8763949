/*
 * Polls the server for battle status and feeds the result into BattleMng. A coroutine wakes every
 * half second and adds 1 to a tick counter when the socket is connected, or 3 when it is not. Once
 * the counter passes 20 it sends a request, which is about every 10.5 s with a socket and every
 * 3.5 s without. SendGetStatus first refreshes team-battle status, then requests the current
 * round, the watched team-battle turn, the known battle ID, or looks up the ongoing battle ID.
 * OnGetStatusReceived either updates the matching battle or installs a new Battle, retries on
 * error code 10, and runs the one stored callback.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class StatusHandler
{
    /// <summary>
    /// Keeps the polling loop running. GetStatusNow also reads it to choose between waiting for the
    /// loop and sending immediately.
    /// </summary>
    private static bool shouldGetStatus = false;
    private static bool shouldSkipBattleIDCheck = false;
    /// <summary>
    /// Handle to the running poll coroutine, passed by reference to the start and stop helpers.
    /// </summary>
    private static Coroutine getStatusCr;
    /// <summary>
    /// Counts half-second steps: +1 with a socket, +3 without. A value above 20 triggers a request.
    /// </summary>
    private static int statusTicks;
    /// <summary>
    /// Shared retry counter for both the ongoingBattleID lookup and status replies with code 10. A
    /// successful reply resets it.
    /// </summary>
    private static int currentStatusTries = 0;
    /// <summary>
    /// A single shared slot: each SendGetStatus or ForceStatusInBattle call replaces it, and
    /// OnGetStatusReceived clears it after invoking it.
    /// </summary>
    static Action battleStatusCb;

    /// <summary>
    /// Write-only. The flag is stored before starting or stopping so that the loop condition sees
    /// the new value.
    /// </summary>
    public static bool ShouldGetStatus
    {
        set
        {
            shouldGetStatus = value;
            if (value)
            {
                StartGetStatus();
            }
            else
            {
                StopGetStatus();
            }
        }
    }
    public static void StartGetStatus()
    {
        Coroutines.SecureStart(GetStatus(), ref getStatusCr);
    }

    public static void StopGetStatus()
    {
        Coroutines.SecureStop(ref getStatusCr);
    }

    public static void GetStatusNow()
    {
        // Just wait for the next status tick
        if (shouldGetStatus)
        {
            // 21 is already above the threshold, so the loop sends on its next check, within about
            // half a second.
            statusTicks = 21;
        }
        else
        {
            // or get it this frame
            SendGetStatus();
        }
    }

    /// <summary>
    /// Coroutine to get the battle status from the server every 10 sec
    /// </summary>
    static IEnumerator GetStatus()
    {
        // Each new run starts counting from zero, so the first request comes only after a full
        // interval.
        statusTicks = 0;
        while (shouldGetStatus)
        {
            if (statusTicks > 20)
            {
                SendGetStatus();
                statusTicks = 0;
            }
            yield return new WaitForSeconds(0.50f);
            // A disconnected player turns polling off through the setter. The loop then exits on
            // its next condition check.
            if (!PlayerMng.Instance.IsConnected)
            {
                ShouldGetStatus = false;
            }
            else if (!SocketMng.Instance.IsConnected)
            {
                // If we have no socket connection, get status more often
                statusTicks += 3;
            }
            else
            {
                statusTicks += 1;
            }
        }
    }

    public static void SendGetStatus(Action cb = null)
    {
        // Check for team battle status
        battleStatusCb = cb;
        // The team-battle status is always fetched first, and the battle request is chosen inside
        // its callback.
        TeamBattleMng.Instance.GetTeamBattleStatus(() =>
        {
            // Normal battle status
            if (BattleMng.Instance != null && BattleMng.Instance.CurrentBattle != null && BattleMng.Instance.CurrentBattle.GameStatus == BattleConfig.GAMESTATUS.PLAYING)
            {
                // A battle in play gets a round-bounded request with the given callback.
                ForceStatusInBattle(cb);
            }
            // else we are in a "reconnect" / fightpreview context where the battle is already updated by Battlemng
            else if (TeamBattleMng.Instance.IsInTeamBattle())
            {
                Debug.Log("GET STATUS WHILE IN TEAM BATTLE FOR BATTLE ID : " + TeamBattleMng.Instance.CurrentTeam.TeamBattle.WatchingBattleTurnID);
                // Get the latest battle
                API.DoSingleApiCall(new APICall("battles.status", new Dictionary<string, object>()
                        {
                            { "id", TeamBattleMng.Instance.CurrentTeam.TeamBattle.WatchingBattleTurnID },
                        }, OnGetStatusReceived));
            }
            else
            {
                // Re-requests by MatchmakingMng's BattleID rather than CurrentBattle.ID.
                if (BattleMng.Instance.CurrentBattle != null)
                {
                    // Get the latest battle
                    API.DoSingleApiCall(new APICall("battles.status", new Dictionary<string, object>()
                        {
                            { "id", MatchmakingMng.Instance.BattleID },
                        }, OnGetStatusReceived));
                }
                else
                {
                    // No battle is known, so the server is asked for the ongoing battle's ID
                    // first.
                    API.DoSingleApiCall(new APICall("battles.ongoingBattleID", null, (Data data, ErrorsData errors) =>
                    {
                        // Code 10 is retried 0.5 s later, at most five times. Any other error ends
                        // here without requesting a status.
                        if (errors != null && errors.HasErrors())
                        {
                            // Those exceptions are kind of normal
                            if (errors.Errors[0].ErrorCode == 10 && currentStatusTries < 5)
                            {
                                // Retry in a few moment
                                currentStatusTries++;
                                LeanTween.delayedCall(0.5f, () =>
                                {
                                    SendGetStatus(cb);
                                });
                            }
                            return;
                        }
                        currentStatusTries = 0;
                        if (data.Exist("Battle"))
                        {
                            // When no "Battle" is returned, the status request below uses the
                            // BattleID already stored.
                            MatchmakingMng.Instance.BattleID = data.GetData("Battle").Get<long>("id");
                        }

                        // Get the latest battle
                        API.DoSingleApiCall(new APICall("battles.status", new Dictionary<string, object>()
                        {
                            { "id", MatchmakingMng.Instance.BattleID },
                        }, OnGetStatusReceived));
                    }));
                }
            }
        });
    }
    
    private static void OnGetStatusReceived(Data data, ErrorsData errors)
    {
        if (errors != null && errors.HasErrors())
        {
            Debug.Log("BATTLE STATUS ERROR : " + errors.GetErrors()[0].Message);
            // Error code 1 with a battle scene open clears the battle ID and the current battle,
            // then returns home. Setting a null battle does not reopen the fight.
            if (errors.GetErrors()[0].ErrorCode == 1 && BattleScene.Instance != null) // Invalid battle
            {
                // current battle is invalid
                MatchmakingMng.Instance.BattleID = 0;
                BattleMng.Instance.CurrentBattle = null;
                ScenesMng.Instance.ShowHome();
            }
            if (errors.Errors[0].ErrorCode == 10)
            {
                currentStatusTries++;
                // The counter is incremented before this check, so the first ten retries wait 1 s
                // and the later ones 5 s. There is no upper limit here.
                LeanTween.delayedCall(currentStatusTries <= 10 ? 1: 5, () =>
                {
                    // Normal battle status
                    if (BattleMng.Instance != null && BattleMng.Instance.CurrentBattle != null && BattleMng.Instance.CurrentBattle.GameStatus == BattleConfig.GAMESTATUS.PLAYING)
                    {
                        ForceStatusInBattle(battleStatusCb);
                    }
                    else
                    {
                        SendGetStatus(battleStatusCb);
                    }
                });
            }
            return;
        }
        currentStatusTries = 0;
        if (data.Exist("Battle"))
        {
            Data battleData = data.GetData("Battle");
            // If we are currently in a battle and the update comes from that battle
            if (BattleMng.Instance.CurrentBattle != null && BattleMng.Instance.CurrentBattle.ID != 0 && BattleMng.Instance.CurrentBattle.ID == battleData.Get<long>("id"))
            {
                // The top-level "Tutorial" entry is copied into the battle data so that the battle
                // receives it.
                if (data.Exist("Tutorial"))
                {
                    battleData.AddSingleData("Tutorial", data.Get("Tutorial"));
                }
                BattleMng.Instance.UpdateBattle(battleData);
                // If the battle scene is not shown
                if (ScenesMng.Instance.CurrentScene != "Fight" && (TeamBattleMng.Instance.CurrentTeam == null || TeamBattleMng.Instance.CurrentTeam.TeamBattle == null || TeamBattleMng.Instance.CurrentTeam.TeamBattle.Step == 5))
                {
                    Debug.Log("[DEBUG] Updated battle but not in fight, forcing fight");
                    ScenesMng.Instance.ShowFight(false);
                }
            }
            else
            {
                // Else create a new battle
                ShouldGetStatus = false;
                if (data.Exist("Tutorial"))
                {
                    battleData.AddSingleData("Tutorial", data.Get("Tutorial"));
                }
                BattleMng.Instance.CurrentBattle = new Battle(battleData);
            }
        }
        Debug.Log("[Debug] invoking callback at the end of get status");

        // Callback after battle status update
        if (battleStatusCb != null)
        {
            battleStatusCb();
            battleStatusCb = null;
        }
    }

    public static void ForceStatusInBattle(Action cb = null)
    {
        // Without a current battle the method returns before storing cb, so an earlier stored
        // callback stays in place.
        if (BattleMng.Instance == null || BattleMng.Instance.CurrentBattle == null) {
            return;
        }
        battleStatusCb = cb;
        // Send battel status request forcing round status
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        if (TeamBattleMng.Instance.IsInTeamBattle()) {
            parameters.Add("id", TeamBattleMng.Instance.CurrentTeam.TeamBattle.WatchingBattleTurnID);
            // When a complete reload is flagged, "round" is omitted to get the full battle. The
            // flag is reset right after, so it applies to one request.
            if (!TeamBattleMng.Instance.ShouldReloadCompleteBattle) {
                // With the new pill phase, the last client should stop updating the interface after player's ready and before 
                // the round update or the other team start to update the interface
                parameters.Add("round", BattleMng.Instance.CurrentBattle.LocalRound - 1);
            }
            TeamBattleMng.Instance.ShouldReloadCompleteBattle = false;
        } else {
            parameters.Add("id", MatchmakingMng.Instance.BattleID);
            // Solo battles are requested by MatchmakingMng's BattleID, always bounded by round.
            parameters.Add("round", BattleMng.Instance.CurrentBattle.LocalRound - 1);
        }
        API.DoSingleApiCall(new APICall("battles.status", parameters, OnGetStatusReceived));
    }
}
