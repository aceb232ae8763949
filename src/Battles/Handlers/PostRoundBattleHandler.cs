/*
 * Runs the end of a round. Process passes both sides' post-round abilities to FightFXsUI. For
 * rain, radioactive or magnetic storm weather it shows weather feedback and waits 0.5 s before
 * ContinueProcess. ContinueProcess forces a status refresh. In a team battle that is not ending,
 * it first waits 1 s and switches to watching the battle that is playing. OnBattleRefresh uses
 * ShouldShowResult to choose between the result screen and a new round.
 */
using UnityEngine;

public class PostRoundBattleHandler : MonoBehaviour
{
    public static void Process()
    {
        FightFXsUI.Instance.ProcessPostRoundAbilities(BattleMng.Instance.CurrentBattle.Player.PostRoundAbilitiesNew,
            BattleMng.Instance.CurrentBattle.Opponent.PostRoundAbilitiesNew);

        if (HasPostRoundWeather())
        {
            ShowPostRoundWeatherFeedback();
            LeanTween.delayedCall(0.5f, ContinueProcess);
        }
        else
        {
            ContinueProcess();
        }
    }

    private static void ContinueProcess()
    {
        // A team battle that continues waits 1 s and switches to the battle now playing before the
        // status refresh.
        if (!ShouldShowResult() && BattleMng.Instance != null && BattleMng.Instance.CurrentBattle != null &&
            BattleMng.Instance.CurrentBattle.IsTeamBattle)
        {
            LeanTween.delayedCall(1, () =>
            {
                TeamBattleMng.Instance.WatchPlayingBattle();
                StatusHandler.ForceStatusInBattle();
            });
        }
        else
        {
            StatusHandler.ForceStatusInBattle();
        }
    }

    public static void OnBattleRefresh()
    {
        if (ShouldShowResult())
        {
            BattleScene.Instance.OnResult();
        }
        else
            BattleScene.Instance.OnNewRound();
    }

    private static bool ShouldShowResult()
    {
        // A pending extra round always prevents the result. Otherwise the result is shown when
        // round 4 is reached, either life is at or below zero, or the status is no longer PLAYING.
        // For example, round 4 with GoToExtraRound true leads to a new round.
        return !BattleMng.Instance.CurrentBattle.GoToExtraRound() &&
               (BattleMng.Instance.CurrentBattle.LocalRound >= 4 ||
                BattleMng.Instance.CurrentBattle.Player.Life <= 0 ||
                BattleMng.Instance.CurrentBattle.Opponent.Life <= 0 ||
                BattleMng.Instance.CurrentBattle.GameStatus != BattleConfig.GAMESTATUS.PLAYING);
    }

    public static bool HasPostRoundWeather()
    {
        if (BattleMng.Instance.CurrentBattle != null && BattleMng.Instance.CurrentBattle.BattleWeather != null)
            if (BattleMng.Instance.CurrentBattle.BattleWeather.ID == WeatherConfig.WEATHER.RAIN ||
                BattleMng.Instance.CurrentBattle.BattleWeather.ID == WeatherConfig.WEATHER.RADIOACTIVE ||
                BattleMng.Instance.CurrentBattle.BattleWeather.ID == WeatherConfig.WEATHER.MAGNETIC_STORM)
                return true;

        return false;
    }

    public static void ShowPostRoundWeatherFeedback()
    {
        // Has cases only for the three weathers that HasPostRoundWeather accepts; any other
        // weather shows nothing.
        switch (BattleMng.Instance.CurrentBattle.BattleWeather.ID)
        {
            case WeatherConfig.WEATHER.RAIN:
                // Rain and radioactivity show the absolute value, because the text already carries
                // the minus sign. The magnetic storm shows Value as it is.
                BattleScene.Instance.ShowWeatherFeedback(T._("IT'S RAINING, -{0} PILLZ TO EACH PLAYER",
                    Mathf.Abs(BattleMng.Instance.CurrentBattle.BattleWeather.Value)));
                break;
            case WeatherConfig.WEATHER.RADIOACTIVE:
                BattleScene.Instance.ShowWeatherFeedback(T._("TOO MUCH RADIOACTIVITY, -{0} LIVES TO EACH PLAYER",
                    Mathf.Abs(BattleMng.Instance.CurrentBattle.BattleWeather.Value)));
                break;
            case WeatherConfig.WEATHER.MAGNETIC_STORM:
                BattleScene.Instance.ShowWeatherFeedback(T._("THE MAGNETIC STORM RAGES, +{0} FREE PILLZ TO EACH PLAYER",
                    BattleMng.Instance.CurrentBattle.BattleWeather.Value));
                break;
        }
    }
}
