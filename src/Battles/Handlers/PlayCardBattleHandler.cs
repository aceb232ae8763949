
/// <summary>
/// Drives the card-play phase. Process unlocks card play and forces a status refresh.
/// OnBattleRefresh reacts to which side has played this round. If exactly one side has played, its
/// bonus is projected onto its current card. If both have played, or the round is an extra round,
/// the turn indicators and timer are hidden, an open info or pillz box zoom is closed, and the
/// scene moves to versus. Otherwise the turn indicators are shown and the timer resumes from the
/// remaining round time.
/// </summary>
public class PlayCardBattleHandler
{
    public static void Process()
    {
        BattleMng.Instance.IsPlayCardLocked = false;
        StatusHandler.ForceStatusInBattle();
    }

    public static void ShowPlayerTurn()
    {
        if (BattleMng.Instance.CurrentBattle == null) return;

        // In a team battle where the turn belongs to another battle, both indicators are hidden
        // and the waiting group is shown.
        if (BattleMng.Instance.CurrentBattle.IsTeamBattle && TeamBattleMng.Instance.CurrentTeam != null &&
            TeamBattleMng.Instance.CurrentTeam.TeamBattle != null &&
            TeamBattleMng.Instance.CurrentTeam.TeamBattle.BattleTurnID != BattleMng.Instance.CurrentBattle.ID)
        {
            BattleScene.Instance.PlayerInBattleUI.ShowPlayerTurnIndicator(false);
            BattleScene.Instance.OpponentInBattleUI.ShowPlayerTurnIndicator(false);

            BattleScene.Instance.WaitingOtherBattleGroup.SetActive(true);
        }
        else
        {
            // Exactly one indicator is lit, chosen by IsPlayerTurn.
            BattleScene.Instance.PlayerInBattleUI.ShowPlayerTurnIndicator(BattleMng.Instance.CurrentBattle
                .IsPlayerTurn());
            BattleScene.Instance.OpponentInBattleUI.ShowPlayerTurnIndicator(
                !BattleMng.Instance.CurrentBattle.IsPlayerTurn());

            BattleScene.Instance.WaitingOtherBattleGroup.SetActive(false);
        }
    }

    public static void HidePlayerTurn()
    {
        BattleScene.Instance.PlayerInBattleUI.ShowPlayerTurnIndicator(false);
        BattleScene.Instance.OpponentInBattleUI.ShowPlayerTurnIndicator(false);
    }

    public static void OnCardClicked(CardPrefab cP)
    {
        BattleScene.Instance.CardInBattleZoomedUI.OpenZoom(cP);
    }

    public static void OnBattleRefresh()
    {
        // An extra round skips card play and goes straight to versus.
        if (BattleMng.Instance.CurrentBattle.IsExtraRound())
        {
            HidePlayerTurn();
            BattleScene.Instance.TimerUI.HideTimer();
            // The zoom is closed only when its info or pillz box is open.
            if (BattleScene.Instance.CardInBattleZoomedUI.IsInfoOrPillzboxOpen())
                BattleScene.Instance.CardInBattleZoomedUI.CloseZoom(false);

            BattleScene.Instance.OnVersus();
            return;
        }

        bool playerPlayed = BattleMng.Instance.CurrentBattle.HasPlayerPlayedThisRound();
        bool opponentPlayed = BattleMng.Instance.CurrentBattle.HasOpponentPlayedThisRound();

        if (playerPlayed && !opponentPlayed)
        {
            FightFXsUI.Instance.ProjectBonusOnCardPlayed(true, BattleScene.Instance.CurrentPlayerCard());
        }
        else if (opponentPlayed && !playerPlayed)
        {
            FightFXsUI.Instance.ProjectBonusOnCardPlayed(false, BattleScene.Instance.CurrentOpponentCard());
        }

        // Fight effects are refreshed on every card, whichever side played.
        foreach (var pCP in BattleScene.Instance.PlayerCards)
        {
            pCP.RefreshFightEffects();
        }

        foreach (var oCP in BattleScene.Instance.OpponentCards)
        {
            oCP.RefreshFightEffects();
        }

        if (playerPlayed && opponentPlayed)
        {
            HidePlayerTurn();

            BattleScene.Instance.TimerUI.HideTimer();
            if (BattleScene.Instance.CardInBattleZoomedUI.IsInfoOrPillzboxOpen())
                BattleScene.Instance.CardInBattleZoomedUI.CloseZoom(false);

            BattleScene.Instance.OnVersus();
        }
        else
        {
            ShowPlayerTurn();
            BattleScene.Instance.TimerUI.LaunchTimer(BattleMng.Instance.CurrentBattle.RoundTotalTime -
                                                     BattleMng.Instance.CurrentBattle.RoundElapsedTime);
        }
    }
}
