/*
 * Finishes a battle. Process stores the battle's rule ID in a static field and in MatchmakingMng.
 * It then loads the result if there is none, with OnResultReceived as the callback, or calls
 * OnResultReceived directly. OnResultReceived goes home at team step 6, otherwise shows the small
 * team result or the full ResultUI. In every branch it then marks the battle DONE and clears the
 * matchmaking BattleID.
 */
using UnityEngine;

public class ResultBattleHandler : MonoBehaviour
{
    private static long lastBattleRuleID;
    public static long LastBattleRuleID => lastBattleRuleID;

    public static void Process()
    {
        lastBattleRuleID = BattleMng.Instance.CurrentBattle.BattleRuleID;
        MatchmakingMng.Instance.LastBattleRuleID = BattleMng.Instance.CurrentBattle.BattleRuleID;

        if (BattleMng.Instance.CurrentBattle.Result == null)
        {
            BattleMng.Instance.CurrentBattle.LoadResult(BattleMng.Instance.CurrentBattle.Player, BattleMng.Instance.CurrentBattle.Opponent, OnResultReceived);
        }
        else
        {
            OnResultReceived();
        }
    }

    public static void OnResultReceived()
    {
        if (BattleMng.Instance.CurrentBattle.IsTeamBattle && TeamBattleMng.Instance.CurrentTeam != null &&
            TeamBattleMng.Instance.CurrentTeam.TeamBattle != null)
        {
            // When the team battle's Step equals 6, the watched battle ID is cleared and the scene
            // returns home instead of showing a result.
            if (TeamBattleMng.Instance.CurrentTeam.TeamBattle.Step == 6)
            {
                TeamBattleMng.Instance.CurrentTeam.TeamBattle.WatchingBattleTurnID = 0;
                ScenesMng.Instance.ShowHome();
            }
            else
            {
                BattleScene.Instance.SmallResultUI.Show(
                    BattleMng.Instance.CurrentBattle.GameStatus == BattleConfig.GAMESTATUS.LEFT,
                    BattleMng.Instance.CurrentBattle.GameStatus == BattleConfig.GAMESTATUS.TIMEOUT);

                // Only a player who was playing moves on, 3 s later, to watch the next battle in
                // play.
                if (BattleScene.Instance.WasPlayingBeforeResult)
                {
                    LeanTween.delayedCall(3, () =>
                    {
                        TeamBattleMng.Instance.WatchPlayingBattle();
                        StatusHandler.ForceStatusInBattle();
                    });
                }
            }
        }
        else
        {
            BattleScene.Instance.ResultUI.SetResult(BattleMng.Instance.CurrentBattle.Result,
                WasFightProperlyFinished());
        }

        // Set after the UI calls in every branch, including when this runs as the LoadResult
        // callback.
        BattleMng.Instance.CurrentBattle.GameStatus = BattleConfig.GAMESTATUS.DONE;

        MatchmakingMng.Instance.BattleID = 0;
    }

    private static bool WasFightProperlyFinished()
    {
        if (BattleMng.Instance.CurrentBattle == null) return false;

        var battle = BattleMng.Instance.CurrentBattle;

        // The fight counts as finished when round 4 was reached, or when someone's life is at or
        // below zero and the two lives differ. Both sides at 0 before round 4 therefore does not
        // count.
        if (battle.LocalRound >= 4 ||
            ((battle.Player.Life <= 0 || battle.Opponent.Life <= 0) && battle.Player.Life != battle.Opponent.Life))
        {
            return true;
        }

        return false;
    }
}
