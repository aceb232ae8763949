/*
 * Static helpers that each send one server call for team and team-battle flows, such as creating
 * and joining teams, inviting, readying, matchmaking, banning and picking clans, building decks,
 * and ending or forfeiting. Most callbacks show the first error in a popup and then still call the
 * caller's callback. Where a nested "Team" object exists, they pass it on; otherwise they pass the
 * raw reply. InvitePlayerInTeam instead stops on error and calls its error callback, GenerateDeck
 * stops on error without calling back, CreateTeamBattle never checks errors, and GetCurrentTeam
 * reports failure as a flag instead of a popup.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class TeamBattleHandler
{
    /// <summary>
    /// Sends teams.create with no parameters. cb runs after the reply even when an error popup was
    /// shown, and receives no data.
    /// </summary>
    public static void CreateNewTeam(Action cb)
    {
        API.DoSingleApiCall(new APICall("teams.create", null, (Data data, ErrorsData errors) =>
        {
            if (errors != null && errors.HasErrors())
            {
                GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
            }
            if (cb != null)
            {
                cb();
            }
        }));
    }

    /// <summary>
    /// Sends teams.create with the mate IDs and the quick-team flag. cb runs whether or not the
    /// call failed.
    /// </summary>
    public static void CreateTeamAndFindOpponents(List<int> matesIDs, bool quickTeam, Action cb)
    {
        API.DoSingleApiCall(new APICall("teams.create", new Dictionary<string, object>()
            {
                { "teamMatesIDs", matesIDs },
                { "fromQuickTeam", quickTeam },
            }
            , (Data data, ErrorsData errors) =>
            {
                if (errors != null && errors.HasErrors())
                {
                    GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
                }
                if (cb != null)
                {
                    cb();
                }
            })
        );
    }

    /// <summary>
    /// The first callback argument is true when the call reported errors or the reply had no
    /// "Team". For example, a clean reply containing "Team" gives (false, the team data).
    /// </summary>
    public static void GetCurrentTeam(Action<bool, Data> cb)
    {
        API.DoSingleApiCall(new APICall("teams.get", null, (Data data, ErrorsData errors) =>
        {
            bool hasError = false;
            Data team = data;
            if (data.Exist("Team")) {
                team = data.GetData("Team");
                // This local is true when a team was found, so it is negated when passed to cb.
                hasError = true;
            }
            if (cb != null) {
                cb(errors != null && errors.HasErrors() || !hasError, team);
            }
        }));
    }

    /// <summary>
    /// On error it shows the popup, calls cbError and returns, so cb runs only on success.
    /// </summary>
    public static void InvitePlayerInTeam(int playerID, Action<Data> cb, Action cbError)
    {
        API.DoSingleApiCall(new APICall("teams.invite", new Dictionary<string, object>()
            {
                { "playerID", playerID },
            },
            (Data data, ErrorsData errors) =>
            {
                if (errors != null && errors.HasErrors())
                {
                    GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
                    if (cbError != null) {
                        cbError();
                    }
                    return;
                }
                Data team = data;
                // cb receives the nested "Team" when present, otherwise the whole reply.
                if (data.Exist("Team")) {
                    team = data.GetData("Team");
                }
                if (cb != null) {
                    cb(team);
                }
            })
        );
    }

    /// <summary>
    /// After an error popup, cb still runs with whatever data came back.
    /// </summary>
    public static void JoinTeam(int teamID, Action<Data> cb)
    {
        API.DoSingleApiCall(new APICall("teams.join", new Dictionary<string, object>()
            {
                { "teamID", teamID },
            },
            (Data data, ErrorsData errors) =>
            {
                if (errors != null && errors.HasErrors())
                {
                    GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
                }
                Data team = data;
                if (data.Exist("Team")) {
                    team = data.GetData("Team");
                }
                if (cb != null) {
                    cb(team);
                }
            })
        );
    }

    /// <summary>
    /// Kicks the given player. cb still runs after an error popup.
    /// </summary>
    public static void KickFromTeam(int playerID, Action<Data> cb)
    {
        API.DoSingleApiCall(new APICall("teams.kick", new Dictionary<string, object>()
            {
                { "playerID", playerID },
            },
            (Data data, ErrorsData errors) =>
            {
                if (errors != null && errors.HasErrors())
                {
                    GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
                }
                Data team = data;
                if (data.Exist("Team")) {
                    team = data.GetData("Team");
                }
                if (cb != null) {
                    cb(team);
                }
            })
        );
    }

    /// <summary>
    /// Leaving is sent as teams.kick with the local player's own ID.
    /// </summary>
    public static void DeleteOrLeaveTeam(Action cb)
    {
        API.DoSingleApiCall(new APICall("teams.kick", new Dictionary<string, object>()
            {
                { "playerID", PlayerMng.Instance.Player.ID },
            },
            (Data data, ErrorsData errors) =>
            {
                if (errors != null && errors.HasErrors())
                {
                    GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
                }
                if (cb != null) {
                    cb();
                }
            })
        );
    }

    /// <summary>
    /// Marks the local player ready. cb gets the team, or the raw reply, even after an error.
    /// </summary>
    public static void SetReady(Action<Data> cb)
    {
        API.DoSingleApiCall(new APICall("teams.ready", null, (Data data, ErrorsData errors) =>
        {
            if (errors != null && errors.HasErrors())
            {
                GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
            }
            Data team = data;
            if (data.Exist("Team")) {
                team = data.GetData("Team");
            }
            if (cb != null) {
                cb(team);
            }
        }));
    }

    /// <summary>
    /// caller is compared with Unity's null, which is also true for a destroyed object. If the view
    /// has been destroyed, cb is skipped.
    /// </summary>
    public static void GetInvitablePlayers(GameObject caller, Action<List<Player>> cb)
    {
        API.DoSingleApiCall(new APICall("teams.invitablePlayers", null, (Data data, ErrorsData errors) =>
        {
            if (errors != null && errors.HasErrors())
            {
                GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
            }
            List<Player> invitablePlayers = new List<Player>();
            if (data.Exist("Players")) {
                // Each entry is wrapped in Data and turned into a Player. A missing "Players" key
                // yields an empty list.
                foreach (object playerData in data.Get("Players") as List<object>) {
                    invitablePlayers.Add(new Player(new Data(playerData)));
                }
            }
            // If something changed in the view
            if (caller != null && cb != null)
            {
                cb(invitablePlayers);
            }
        }));
    }

    /// <summary>
    /// Starts the quick team-battle search. cb runs whatever the outcome.
    /// </summary>
    public static void StartFindingOpponents(Action cb)
    {
        API.DoSingleApiCall(new APICall("teambattles.quickTeamBattle", null, (Data data, ErrorsData errors) =>
        {
            if (errors != null && errors.HasErrors())
            {
                GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
            }
            if (cb != null) {
                cb();
            }
        }));
    }

    /// <summary>
    /// Stops the quick team-battle search. cb runs whatever the outcome.
    /// </summary>
    public static void StopFindingOpponents(Action cb)
    {
        API.DoSingleApiCall(new APICall("teambattles.stopQuickTeamBattle", null, (Data data, ErrorsData errors) =>
        {
            if (errors != null && errors.HasErrors())
            {
                GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
            }
            if (cb != null) {
                cb();
            }
        }));
    }

    public static void GetAvailableClans(Action<List<int>> cb)
    {
        API.DoSingleApiCall(new APICall("teambattles.clans", null, (Data data, ErrorsData errors) =>
        {
            if (errors != null && errors.HasErrors())
            {
                GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
            }
            List<int> clansList = new List<int>();
            if (data.Exist("clanIDs")) {
                foreach (object clanID in data.Get("clanIDs") as List<object>) {
                    // Convert.ToInt32 accepts any boxed numeric type, so the stored element type
                    // does not need to be int.
                    clansList.Add(Convert.ToInt32(clanID));
                }
            }
            if (cb != null) {
                cb(clansList);
            }
        }));
    }

    /// <summary>
    /// Sends the picked clan IDs and returns the characters they allow. A missing "charactersData"
    /// yields an empty list.
    /// </summary>
    public static void GetPickableCharacters(List<int> pickedClans, Action<List<CardInDeck>> cb)
    {
        API.DoSingleApiCall(new APICall("teambattles.charactersForClans", new Dictionary<string, object>()
        {
            { "clanIDs", pickedClans },
        }, (Data data, ErrorsData errors) =>
        {
            if (errors != null && errors.HasErrors())
            {
                GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
            }
            List<CardInDeck> pickableCharacters = new List<CardInDeck>();
            if (data.Exist("charactersData")) {
                foreach (object cardData in data.Get("charactersData") as List<object>) {
                    pickableCharacters.Add(new CardInDeck(new Data(cardData)));
                }
            }
            if (cb != null) {
                cb(pickableCharacters);
            }
        })
        );
    }

    /// <summary>
    /// No error check: cb runs after any reply, and no popup is shown.
    /// </summary>
    public static void CreateTeamBattle(int teamID, int opponentTeamID, Action cb)
    {
        API.DoSingleApiCall(new APICall("teambattles.create", new Dictionary<string, object>()
        {
            { "teamID", teamID },
            { "opponentTeamID", opponentTeamID },
        }, (Data data, ErrorsData errors) =>
        {
            if (cb != null) {
                cb();
            }
        })
        );
    }

    /// <summary>
    /// Readies the team for the given team battle and passes back the team, or the raw reply.
    /// </summary>
    public static void SetReadyInTeamBattle(int teamBattleID, Action<Data> cb)
    {
        API.DoSingleApiCall(new APICall("teambattles.ready", new Dictionary<string, object>()
        {
            { "teamBattleID", teamBattleID },
        }, (Data data, ErrorsData errors) =>
        {
            if (errors != null && errors.HasErrors())
            {
                GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
            }
            Data team = data;
            if (data.Exist("Team")) {
                team = data.GetData("Team");
            }
            if (cb != null) {
                cb(team);
            }
        })
        );
    }

    /// <summary>
    /// Sends the clan IDs as an array, whereas PickClans below sends the list object itself.
    /// </summary>
    public static void BanClans(int teamBattleID, List<int> clanIDs, Action cb)
    {
        API.DoSingleApiCall(new APICall("teambattles.ban", new Dictionary<string, object>()
        {
            { "clanIDs", clanIDs.ToArray() },
            { "teamBattleID", teamBattleID },
        }, (Data data, ErrorsData errors) =>
        {
            if (errors != null && errors.HasErrors())
            {
                GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
            }
            if (cb != null) {
                cb();
            }
        })
        );
    }

    /// <summary>
    /// Picks clans for the team battle. cb runs even after an error popup.
    /// </summary>
    public static void PickClans(int teamBattleID, List<int> clanIDs, Action cb)
    {
        API.DoSingleApiCall(new APICall("teambattles.pick", new Dictionary<string, object>()
        {
            { "clanIDs", clanIDs },
            { "teamBattleID", teamBattleID },
        }, (Data data, ErrorsData errors) =>
        {
            if (errors != null && errors.HasErrors())
            {
                GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
            }
            if (cb != null) {
                cb();
            }
        })
        );
    }

    public static void CreateDeck(int teamBattleID, List<CardInDeck> cards, Action cb)
    {
        List<Dictionary<string, object>> deckData = new List<Dictionary<string, object>>();
        // Each card is reduced to its id, level and state for the request.
        foreach (CardInDeck card in cards) {
            deckData.Add(new Dictionary<string, object>() {
                { "id", card.ID },
                { "level", card.Level },
                { "state", card.State },
            });
        }
        API.DoSingleApiCall(new APICall("teambattles.deck", new Dictionary<string, object>()
        {
            { "charactersData", deckData },
            { "teamBattleID", teamBattleID },
        }, (Data data, ErrorsData errors) =>
        {
            if (errors != null && errors.HasErrors())
            {
                GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
            }
            if (cb != null) {
                cb();
            }
        })
        );
    }

    /// <summary>
    /// Ends the given team battle. cb runs even after an error popup.
    /// </summary>
    public static void EndTeamBattle(int teamBattleID, Action cb)
    {
        API.DoSingleApiCall(new APICall("teambattles.end", new Dictionary<string, object>()
        {
            { "teamBattleID", teamBattleID },
        }, (Data data, ErrorsData errors) =>
        {
            if (errors != null && errors.HasErrors())
            {
                GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
            }
            if (cb != null) {
                cb();
            }
        })
        );
    }

    public static void GenerateDeck(List<int> clans, Action<List<CardInDeck>> cb)
    {
        // A team battle is needed because its RoomID goes into the request. Without one, a
        // localized popup is shown and cb never runs.
        if (TeamBattleMng.Instance.CurrentTeam == null || TeamBattleMng.Instance.CurrentTeam.TeamBattle == null) {
            GenericPopupView.Instance.Show(T._("Error"), T._("Autodeck not available"));
            return;
        }
        API.DoSingleApiCall(new APICall("autodeck.generate", new Dictionary<string, object>()
        {
            { "roomID", TeamBattleMng.Instance.CurrentTeam.TeamBattle.RoomID },
            { "selectedClansIDs", clans.ToArray() },
        }, (Data data, ErrorsData errors) =>
        {
            if (errors != null && errors.HasErrors())
            {
                GenericPopupView.Instance.Show(T._("Error"), errors.GetErrors()[0].Message);
                // On API errors it returns here, so cb is not called.
                return;
            }
            List<CardInDeck> pickableCharacters = new List<CardInDeck>();
            // Reads "Characters" without checking that it exists, unlike the other list readers
            // here.
            foreach (object cardData in data.Get("Characters") as List<object>) {
                pickableCharacters.Add(new CardInDeck(new Data(cardData)));
            }
            if (cb != null) {
                cb(pickableCharacters);
            }
        })
        );
    }

    /// <summary>
    /// Forfeits the given team battle. cb runs even after an error popup.
    /// </summary>
    public static void Forfeit(int teamBattleID, Action cb)
    {
        API.DoSingleApiCall(new APICall("teambattles.forfeit", new Dictionary<string, object>()
        {
            { "teamBattleID", teamBattleID },
        }, (Data data, ErrorsData errors) =>
        {
            if (errors != null && errors.HasErrors())
            {
                GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
            }
            if (cb != null) {
                cb();
            }
        })
        );
    }
}
