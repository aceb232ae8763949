/*
 * Drives the team draft screen, where four players, two per team, take turns banning and then
 * picking clans. Show resets the state kept for one draft and calls Refresh. Refresh redraws the
 * four player panels, rebuilds the clan grid for the current step and restarts a one-second timer
 * coroutine. Clicking a clan toggles it in currentClanSelectedIDs, a local selection that is only
 * sent when a ban, skip, pick or random button passes it to TeamBattleHandler. Each send callback
 * clears the selection and redraws the grid, and every action returns early unless the local
 * player's ID holds the turn.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TeamBattlePicksAndBansView : MonoBehaviour
{

    /// <summary>
    /// Static handle to the view, assigned in the constructor, so it points at the most recently
    /// constructed instance.
    /// </summary>
    public static TeamBattlePicksAndBansView Instance;

    public TeamBattlePicksAndBansView()
    {
        Instance = this;
    }

    [Header("Emotes")]
    [SerializeField] private TeamEmotesUI teamEmotesUI;
    /// <summary>
    /// Exposes the serialized emotes panel so other code can reach it through Instance.
    /// </summary>
    public TeamEmotesUI TeamEmotesUI { get { return teamEmotesUI; } }

    [Header("Motion Popup")]
    [SerializeField] private MotionPopup motionPopup;

    [Header("Players")]
    [SerializeField] private PlayerInRoomPrefab firstPlayerUI = null;
    [SerializeField] private Image firstPlayerBgImg = null;
    [SerializeField] private Transform firstPlayerBansLayout = null;
    [SerializeField] private Transform firstPlayerPicksLayout = null;
    [SerializeField] private GameObject firstPlayerReadyImg = null;
    [SerializeField] private GameObject firstPlayerOutlineImg = null;
    [SerializeField] private PlayerInRoomPrefab secondPlayerUI = null;
    [SerializeField] private Image secondPlayerBgImg = null;
    [SerializeField] private Transform secondPlayerBansLayout = null;
    [SerializeField] private Transform secondPlayerPicksLayout = null;
    [SerializeField] private GameObject secondPlayerReadyImg = null;
    [SerializeField] private GameObject secondPlayerOutlineImg = null;
    [SerializeField] private PlayerInRoomPrefab firstOpponentUI = null;
    [SerializeField] private Image firstOpponentBgImg = null;
    [SerializeField] private Transform firstOpponentBansLayout = null;
    [SerializeField] private Transform firstOpponentPicksLayout = null;
    [SerializeField] private GameObject firstOpponentReadyImg = null;
    [SerializeField] private GameObject firstOpponentOutlineImg = null;
    [SerializeField] private PlayerInRoomPrefab secondOpponentUI = null;
    [SerializeField] private Image secondOpponentBgImg = null;
    [SerializeField] private Transform secondOpponentBansLayout = null;
    [SerializeField] private Transform secondOpponentPicksLayout = null;
    [SerializeField] private GameObject secondOpponentReadyImg = null;
    [SerializeField] private GameObject secondOpponentOutlineImg = null;

    [Header("Clans zone")]
    [SerializeField] private GameObject clansZone = null;
    [SerializeField] private TextMeshProUGUI clansTitleText = null;
    [SerializeField] private Transform clansLayout = null;
    [SerializeField] private GameObject clanSelectorPrefab = null;
    [SerializeField] private GameObject banBtn = null;
    [SerializeField] private GameObject skipBtn = null;
    [SerializeField] private GameObject pickBtn = null;
    [SerializeField] private GameObject randomOrFinishPickBtn = null;
    [SerializeField] private TextMeshProUGUI picksBansTimerText = null;
    /// <summary>
    /// Clan IDs toggled on in the grid but not yet sent; recreated in Show and cleared in each send
    /// callback.
    /// </summary>
    private List<int> currentClanSelectedIDs;

    /// <summary>
    /// Each flag is set once the matching player's Picks contain 0, so the deck-done sound plays
    /// once per player per Show.
    /// </summary>
    private bool firstPlayerDone = false;
    private bool secondPlayerDone = false;
    private bool firstOpponentDone = false;
    private bool secondOpponentDone = false;
    /// <summary>
    /// False until the first RefreshPlayers after Show, which is the only pass that calls SetPlayer
    /// on the four profile widgets.
    /// </summary>
    private bool arePlayersDisplayed = false;
    /// <summary>
    /// Last seen turn holder, compared in RefreshPlayers to play the next-player sound only when
    /// the turn moves.
    /// </summary>
    private int lastPlayerID = 0;
    private Coroutine refreshPicksBansTimerCr;

    public void Show()
    {
        motionPopup.Show();

        SoundMng.Instance.PlayMusic("music_teamdraft", true, true, false, 1f);

        currentClanSelectedIDs = new List<int>();
        // Seeding this with the current turn holder keeps RefreshPlayers from playing the
        // next-player sound as the screen opens.
        lastPlayerID = TeamBattleMng.Instance.CurrentTeam.TeamBattle.PlayerIDStepTurn;
        // Resetting these lets the profiles be filled again and the deck-done sounds play again
        // for this draft.
        arePlayersDisplayed = false;

        firstPlayerDone = false;
        secondPlayerDone = false;
        firstOpponentDone = false;
        secondOpponentDone = false;

        Refresh();
    }

    /// <summary>
    /// Redraws everything from the current team battle state; it also restarts the timer, so the
    /// turn holder's name and whether it is our turn are read again on each call.
    /// </summary>
    public void Refresh()
    {
        RefreshPlayers();

        ShowClans();

        StartPickBanTimer();
    }

    public void Hide()
    {
        motionPopup.Hide(null);

        SoundMng.Instance.StopMusic(true);
    }

    private void RefreshPlayers()
    {
        // The sound plays when the turn holder differs from the last one seen. The new ID is then
        // stored, so later refreshes during the same turn stay silent.
        if (lastPlayerID != TeamBattleMng.Instance.CurrentTeam.TeamBattle.PlayerIDStepTurn)
        {
            SoundMng.Instance.PlaySFX("teambattles_nextplayer", 1f);
            lastPlayerID = TeamBattleMng.Instance.CurrentTeam.TeamBattle.PlayerIDStepTurn;
        }

        if (!arePlayersDisplayed)
        {
            // Profile widgets are filled only on the first pass; the rest of each seat's block
            // runs again on every refresh.
            firstPlayerUI.SetPlayer(TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetPlayerTeam().Players[0], 0, ModesConfig.TEAM_DRAFT, true);
        }
        // The seat whose ID holds the turn is drawn at full alpha and the others at 0.78; e.g. if
        // PlayerIDStepTurn equals this player's ID the color is (1, 1, 1, 1).
        firstPlayerBgImg.color = TeamBattleMng.Instance.CurrentTeam.TeamBattle.PlayerIDStepTurn == TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetPlayerTeam().Players[0].ID ? new Color(1, 1, 1, 1) : new Color(1, 1, 1, 0.78f);
        GenerateClansLayout(TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetPlayerTeam().Players[0].Bans, firstPlayerBansLayout);
        // Passing isPick makes GenerateClansLayout skip the 0 entry that the random-or-finish
        // button adds to Picks; that same 0 turns on the ready marker below.
        GenerateClansLayout(TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetPlayerTeam().Players[0].Picks, firstPlayerPicksLayout, true);
        firstPlayerReadyImg.SetActive(TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetPlayerTeam().Players[0].Picks.Contains(0));
        // The done flag stops the sound from repeating on later refreshes while the 0 stays in
        // Picks.
        if(!firstPlayerDone && TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetPlayerTeam().Players[0].Picks.Contains(0))
        {
            SoundMng.Instance.PlaySFX("teambattles_deckdone", 1f);
            firstPlayerDone = true;
        }
        firstPlayerOutlineImg.SetActive(TeamBattleMng.Instance.CurrentTeam.TeamBattle.PlayerIDStepTurn == TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetPlayerTeam().Players[0].ID);

        if (!arePlayersDisplayed)
        {
            secondPlayerUI.SetPlayer(TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetPlayerTeam().Players[1], 1, ModesConfig.TEAM_DRAFT, true);
        }
        secondPlayerBgImg.color = TeamBattleMng.Instance.CurrentTeam.TeamBattle.PlayerIDStepTurn == TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetPlayerTeam().Players[1].ID ? new Color(1, 1, 1, 1) : new Color(1, 1, 1, 0.78f);
        GenerateClansLayout(TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetPlayerTeam().Players[1].Bans, secondPlayerBansLayout);
        GenerateClansLayout(TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetPlayerTeam().Players[1].Picks, secondPlayerPicksLayout, true);
        secondPlayerReadyImg.SetActive(TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetPlayerTeam().Players[1].Picks.Contains(0));
        if(!secondPlayerDone && TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetPlayerTeam().Players[1].Picks.Contains(0))
        {
            SoundMng.Instance.PlaySFX("teambattles_deckdone", 1f);
            secondPlayerDone = true;
        }
        secondPlayerOutlineImg.SetActive(TeamBattleMng.Instance.CurrentTeam.TeamBattle.PlayerIDStepTurn == TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetPlayerTeam().Players[1].ID);

        if (!arePlayersDisplayed)
        {
            firstOpponentUI.SetPlayer(TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetOpponentTeam().Players[0], 2, ModesConfig.TEAM_DRAFT, true);
        }
        firstOpponentBgImg.color = TeamBattleMng.Instance.CurrentTeam.TeamBattle.PlayerIDStepTurn == TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetOpponentTeam().Players[0].ID ? new Color(1, 1, 1, 1) : new Color(1, 1, 1, 0.78f);
        GenerateClansLayout(TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetOpponentTeam().Players[0].Bans, firstOpponentBansLayout);
        GenerateClansLayout(TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetOpponentTeam().Players[0].Picks, firstOpponentPicksLayout, true);
        firstOpponentReadyImg.SetActive(TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetOpponentTeam().Players[0].Picks.Contains(0));
        if(!firstOpponentDone && TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetOpponentTeam().Players[0].Picks.Contains(0))
        {
            SoundMng.Instance.PlaySFX("teambattles_deckdone", 1f);
            firstOpponentDone = true;
        }
        firstOpponentOutlineImg.SetActive(TeamBattleMng.Instance.CurrentTeam.TeamBattle.PlayerIDStepTurn == TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetOpponentTeam().Players[0].ID);

        if (!arePlayersDisplayed)
        {
            secondOpponentUI.SetPlayer(TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetOpponentTeam().Players[1], 3, ModesConfig.TEAM_DRAFT, true);
        }
        secondOpponentBgImg.color = TeamBattleMng.Instance.CurrentTeam.TeamBattle.PlayerIDStepTurn == TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetOpponentTeam().Players[1].ID ? new Color(1, 1, 1, 1) : new Color(1, 1, 1, 0.78f);
        GenerateClansLayout(TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetOpponentTeam().Players[1].Bans, secondOpponentBansLayout);
        GenerateClansLayout(TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetOpponentTeam().Players[1].Picks, secondOpponentPicksLayout, true);
        secondOpponentReadyImg.SetActive(TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetOpponentTeam().Players[1].Picks.Contains(0));
        if(!secondOpponentDone && TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetOpponentTeam().Players[1].Picks.Contains(0))
        {
            SoundMng.Instance.PlaySFX("teambattles_deckdone", 1f);
            secondOpponentDone = true;
        }
        secondOpponentOutlineImg.SetActive(TeamBattleMng.Instance.CurrentTeam.TeamBattle.PlayerIDStepTurn == TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetOpponentTeam().Players[1].ID);

        // Set last, so the SetPlayer calls above run only on the first refresh after Show.
        arePlayersDisplayed = true;
    }

    /// <summary>
    /// Rebuilds the title, action buttons and clan grid for the current step: step 2 is the ban
    /// step and any other step is the pick step. The buttons are shown to everyone but are
    /// interactable only while the local player holds the turn.
    /// </summary>
    private void ShowClans()
    {
        clansZone.SetActive(true);

        if (TeamBattleMng.Instance.CurrentTeam.TeamBattle.Step == 2)
        {
            clansTitleText.text = T._("Select up to two clans to ban");
            banBtn.SetActive(true);
            banBtn.GetComponent<Button>().interactable = TeamBattleMng.Instance.CurrentTeam.TeamBattle.PlayerIDStepTurn == PlayerMng.Instance.Player.ID;
            skipBtn.SetActive(true);
            skipBtn.GetComponent<Button>().interactable = TeamBattleMng.Instance.CurrentTeam.TeamBattle.PlayerIDStepTurn == PlayerMng.Instance.Player.ID;
            pickBtn.SetActive(false);
            randomOrFinishPickBtn.SetActive(false);
        }
        else
        {
            // The count is of picks already sent (Picks), not the local selection, measured
            // against the 8-clan cap that OnClanSelected enforces.
            clansTitleText.text = T._("Select clans to build your deck (") + " (" + TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetPlayerInTeamBattle().Picks.Count + "/8 max)";
            banBtn.SetActive(false);
            skipBtn.SetActive(false);
            pickBtn.SetActive(true);
            pickBtn.GetComponent<Button>().interactable = TeamBattleMng.Instance.CurrentTeam.TeamBattle.PlayerIDStepTurn == PlayerMng.Instance.Player.ID;
            randomOrFinishPickBtn.SetActive(true);
            randomOrFinishPickBtn.GetComponent<Button>().interactable = TeamBattleMng.Instance.CurrentTeam.TeamBattle.PlayerIDStepTurn == PlayerMng.Instance.Player.ID;
            randomOrFinishPickBtn.GetComponentInChildren<TextMeshProUGUI>().text = T._("Random");
        }

        // Old selectors are removed before new ones are built from AvailableClans; selection state
        // comes from currentClanSelectedIDs, so toggles survive each rebuild.
        ClearClans();

        foreach (int id in TeamBattleMng.Instance.AvailableClans)
        {
            // In the ban step every available clan is listed and the banned ones are flagged
            // through SetTeamDraftInfos; in the pick step banned clans are left out entirely.
            if (TeamBattleMng.Instance.CurrentTeam.TeamBattle.Step == 2)
            {
                GameObject g = Instantiate(clanSelectorPrefab, clansLayout, false);
                g.GetComponent<ClanSelectorPrefab>().SetClan(ClansMng.Instance.GetClan(id), OnClanSelected, currentClanSelectedIDs.Contains(id), -1, false);
                g.GetComponent<ClanSelectorPrefab>().SetTeamDraftInfos(TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetBannedClans().Contains(id));
            }
            else if (!TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetBannedClans().Contains(id))
            {
                GameObject g = Instantiate(clanSelectorPrefab, clansLayout, false);
                g.GetComponent<ClanSelectorPrefab>().SetClan(ClansMng.Instance.GetClan(id), OnClanSelected, currentClanSelectedIDs.Contains(id), -1, false);
            }
        }
    }

    private void ClearClans()
    {
        // Unity defers Destroy to the end of the frame, so the old children stay in the hierarchy
        // while ShowClans adds the new ones.
        foreach (Transform t in clansLayout)
        {
            Destroy(t.gameObject);
        }
    }

    /// <summary>
    /// Validates a click, then toggles the clan in the local selection and redraws. Checks run in
    /// this order: not our turn (silent), banned, already picked, then the step limit.
    /// </summary>
    private void OnClanSelected(Clan c)
    {
        if (TeamBattleMng.Instance.CurrentTeam.TeamBattle.PlayerIDStepTurn != PlayerMng.Instance.Player.ID) return;

        if (TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetBannedClans().Contains(c.ID))
        {
            GenericPopupView.Instance.Show(T._("Wait!"), T._("This clan is banned"));
            return;
        }

        if (TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetPlayerInTeamBattle().Picks.Contains(c.ID))
        {
            GenericPopupView.Instance.Show(T._("Wait!"), T._("You already picked this clan"));
            return;
        }

        // The ban step allows two selected clans. With two already chosen, a third is refused,
        // while clicking one of the two still falls through and deselects it.
        if (TeamBattleMng.Instance.CurrentTeam.TeamBattle.Step == 2 && currentClanSelectedIDs.Count >= 2 && !currentClanSelectedIDs.Contains(c.ID))
        {
            GenericPopupView.Instance.Show(T._("Wait!"), T._("You can't ban more than {0} clans", 2));
            return;
        }

        // The pick step caps selected plus already-picked clans at 8. With 5 picks sent and 3
        // selected, 3 + 5 = 8, so a new clan is refused, but any of the 3 can still be unselected.
        if (TeamBattleMng.Instance.CurrentTeam.TeamBattle.Step == 3 && currentClanSelectedIDs.Count + TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetPlayerInTeamBattle().Picks.Count >= 8 && !currentClanSelectedIDs.Contains(c.ID))
        {
            GenericPopupView.Instance.Show(T._("Wait!"), T._("You can't pick more than {0} clans", 8));
            return;
        }

        if (currentClanSelectedIDs.Contains(c.ID))
        {
            currentClanSelectedIDs.Remove(c.ID);
        }
        else
        {
            currentClanSelectedIDs.Add(c.ID);
        }

        ShowClans();
    }

    /// <summary>
    /// Sends the selected clans as bans. An empty selection is refused here and must go through
    /// OnSkipBanClan instead.
    /// </summary>
    public void OnBanClan()
    {
        if (TeamBattleMng.Instance.CurrentTeam.TeamBattle.PlayerIDStepTurn != PlayerMng.Instance.Player.ID) return;

        SoundMng.Instance.PlaySFX("teambattles_clic", 1f);
        if(currentClanSelectedIDs.Count <= 0)
        {
            GenericPopupView.Instance.Show(T._("Wait!"), T._("Select at least one clan to ban, or skip the selection"));
            return;
        }

        // The selection is cleared and the grid redrawn only inside the callback handed to
        // BanClans.
        TeamBattleHandler.BanClans(TeamBattleMng.Instance.CurrentTeam.TeamBattle.ID, currentClanSelectedIDs, () =>
        {
            currentClanSelectedIDs.Clear();
            ShowClans();
        });
    }

    /// <summary>
    /// Sends an empty ban list, which passes this ban turn without banning anything.
    /// </summary>
    public void OnSkipBanClan()
    {
        if (TeamBattleMng.Instance.CurrentTeam.TeamBattle.PlayerIDStepTurn != PlayerMng.Instance.Player.ID) return;

        SoundMng.Instance.PlaySFX("teambattles_clic", 1f);
        TeamBattleHandler.BanClans(TeamBattleMng.Instance.CurrentTeam.TeamBattle.ID, new List<int>(), () =>
        {
            currentClanSelectedIDs.Clear();
            ShowClans();
        });
    }

    /// <summary>
    /// Sends the selected clans as picks; an empty selection is refused with a popup.
    /// </summary>
    public void OnPickClans()
    {
        if (TeamBattleMng.Instance.CurrentTeam.TeamBattle.PlayerIDStepTurn != PlayerMng.Instance.Player.ID) return;

        SoundMng.Instance.PlaySFX("teambattles_clic", 1f);
        if(currentClanSelectedIDs.Count <= 0)
        {
            GenericPopupView.Instance.Show(T._("Wait!"), T._("Select at least one clan to pick"));
            return;
        }

        TeamBattleHandler.PickClans(TeamBattleMng.Instance.CurrentTeam.TeamBattle.ID, currentClanSelectedIDs, () =>
        {
            currentClanSelectedIDs.Clear();
            ShowClans();
        });
    }

    /// <summary>
    /// Sends a single 0 as the pick. RefreshPlayers reads a 0 in a player's Picks as the ready
    /// state, and GenerateClansLayout hides it from the picks row.
    /// </summary>
    public void OnRandomOrFinishPickClans()
    {
        if (TeamBattleMng.Instance.CurrentTeam.TeamBattle.PlayerIDStepTurn != PlayerMng.Instance.Player.ID) return;

        SoundMng.Instance.PlaySFX("teambattles_clic", 1f);
        TeamBattleHandler.PickClans(TeamBattleMng.Instance.CurrentTeam.TeamBattle.ID, new List<int>() { 0 }, () =>
        {
            currentClanSelectedIDs.Clear();
            ShowClans();
        });
    }


    /// <summary>
    /// Replaces every child of layout with one icon per clan ID, using the low-resolution clan
    /// sprite. With isPick set, ID 0 is skipped, so a picks list of {0} gives an empty row.
    /// </summary>
    private void GenerateClansLayout(List<int> clansIDs, Transform layout, bool isPick = false)
    {
        foreach (Transform t in layout)
        {
            Destroy(t.gameObject);
        }

        foreach (int clanID in clansIDs)
        {
            if (isPick && clanID == 0) continue;

            GameObject o = new GameObject("clanIcon");
            // Assigning parent this way keeps the world scale, so localScale is reset to one two
            // lines below.
            o.transform.parent = layout;
            o.AddComponent<Image>();
            o.GetComponent<Image>().sprite = ClansMng.Instance.GetClanSpriteLow(ClansMng.Instance.GetClan(clanID), true);
            o.transform.localScale = Vector3.one;
        }

        // Forces the layout on this RectTransform to place the new icons now rather than on the
        // next layout pass; layout must carry a RectTransform.
        LayoutRebuilder.ForceRebuildLayoutImmediate(layout.GetComponent<RectTransform>());
    }

    private void StartPickBanTimer()
    {
        // Hands the timer coroutine and its stored handle to Coroutines.SecureStart on every
        // Refresh.
        Coroutines.SecureStart(RefreshPicksBansTimer(), ref refreshPicksBansTimerCr);
    }
    private IEnumerator RefreshPicksBansTimer()
    {
        // The turn holder's name and whether the turn is ours are captured once, so a turn change
        // shows in the text only after the next Refresh restarts this coroutine.
        string playerName = TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetPlayerInTeamBattleWithID(TeamBattleMng.Instance.CurrentTeam.TeamBattle.PlayerIDStepTurn).Name;
        bool ourTurn = TeamBattleMng.Instance.CurrentTeam.TeamBattle.PlayerIDStepTurn == PlayerMng.Instance.Player.ID;

        picksBansTimerText.GetComponent<BounceThis>().enabled = ourTurn;

        // Loops while this object is active and the step is 2 or 3; any other step ends the
        // coroutine.
        while (gameObject.activeSelf && (TeamBattleMng.Instance.CurrentTeam.TeamBattle.Step == 2 || TeamBattleMng.Instance.CurrentTeam.TeamBattle.Step == 3))
        {
            int timeLeft = TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetStepTimeLeft();
            // Negative remaining time is shown as 0.
            if (timeLeft < 0) timeLeft = 0;

            if(ourTurn)
            {
                picksBansTimerText.text = T._("Your turn") + " : " + timeLeft + " " + T._("seconds left");
            }
            else
            {
                picksBansTimerText.text = T._("{0}'s turn", playerName) + " : " + timeLeft + " " + T._("seconds left");
            }
            // WaitForSecondsRealtime ignores Time.timeScale, so the countdown keeps real seconds.
            yield return new WaitForSecondsRealtime(1);
            // Each tick advances the local step clock by one, so the countdown moves between
            // status updates. Once GetStepTimeLeft drops below 0, the status is requested from
            // TeamBattleMng on every further tick until the step changes.
            TeamBattleMng.Instance.CurrentTeam.TeamBattle.CurrentTimeStep += 1;
            if(TeamBattleMng.Instance.CurrentTeam.TeamBattle.GetStepTimeLeft() < 0) TeamBattleMng.Instance.GetTeamBattleStatus(null);
        }
    }

}
