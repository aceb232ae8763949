/*
 * Holds the battle the client is currently in and sends the player's actions on it to the server.
 * Setting CurrentBattle opens the fight scene unless the battle scene is in its "new_round" step,
 * and UpdateBattle merges incoming status data into the battle and refreshes the scene. PlayCard
 * locks further plays until the server answers: error paths release the lock, while success asks
 * StatusHandler for a fresh in-battle status. Forfeit retries up to five times on error code 10
 * and then falls back to a status poll. The remaining queries read the battle's weather to adjust
 * rules such as fury cost, minimum pillz and the round limit.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Stores all data relative to an active battle.
/// </summary>
public class BattleMng : MonoBehaviour
{
    /// <summary>
    /// Assigned in the constructor, so it refers to the most recently constructed instance.
    /// </summary>
    public static BattleMng Instance;
    /// <summary>
    /// Guards PlayCard against a second request while one is in flight. It is set before the call
    /// and cleared only on error paths here; other code can clear it through IsPlayCardLocked.
    /// </summary>
    private bool isPlayCardLocked;
    private Battle currentBattle;
    /// <summary>
    /// The getter returns this same list, so callers read and add to the shared instance.
    /// </summary>
    private List<int> alreadyPlayedDialogs = new List<int>();
    /// <summary>
    /// Counts consecutive forfeit retries after error code 10. It is reset only when a forfeit
    /// succeeds.
    /// </summary>
    private int currentForfeitTries = 0;

    public bool IsPlayCardLocked
    {
        get
        {
            return isPlayCardLocked;
        }
        set
        {
            isPlayCardLocked = value;
        }
    }

    public Battle CurrentBattle
    {
        get
        {
            return currentBattle;
        }
        set
        {
            currentBattle = value;
            // The fight scene is skipped while a battle scene exists and is in its "new_round"
            // step. A null value never opens it.
            if (BattleScene.Instance == null || !BattleScene.Instance.CurrentStep.Equals("new_round"))
            {
                if (value != null)
                {
                    // The flag is true only when a battle scene exists and shows a different
                    // battle. For example, a scene showing battle 7 given battle 8 passes true; no
                    // scene, or the same battle 7, passes false.
                    ScenesMng.Instance.ShowFight(BattleScene.Instance != null && !(BattleScene.Instance.CurrentBattleID == currentBattle.ID));
                }
            }
        }
    }
    public List<int> AlreadyPlayedDialogs
    {
        get
        {
            return alreadyPlayedDialogs;
        }
    }

    public BattleMng()
    {
        Instance = this;
    }

    public void UpdateBattle(Data data)
    {
        Debug.Log("Status received, update battle");
        // A reply without "status" is treated as "battle_timeout" before being applied.
        if (!data.Exist("status"))
        {
            data.AddSingleData("status", "battle_timeout");
        }
        // Dereferences currentBattle. StatusHandler calls this only after matching the reply's ID
        // to the current battle.
        currentBattle.SetData(data);
        if (BattleScene.Instance != null)
        {
            BattleScene.Instance.RefreshHandler();
        }
    }

    public void PlayCard(CardInBattle card, int pillzPlayed, bool fury)
    {
        // Further plays are silently ignored while a request is pending.
        if (isPlayCardLocked)
        {
            return;
        }
        isPlayCardLocked = true;
        API.DoSingleApiCall(new APICall("battles.play", new Dictionary<string, object>()
        {
            { "id", CurrentBattle.ID },
            { "characterInBattleID", card.InBattleID },
            { "pillz", pillzPlayed },
            { "fury", fury },
        }, OnPlayCardSuccess, OnPlayCardError));
    }

    private void OnPlayCardSuccess(Data data, ErrorsData errors)
    {
        // Server-side rejections arrive through this success callback. The lock is released and
        // the first error message is shown.
        if (errors != null && errors.HasErrors())
        {
            isPlayCardLocked = false;
            GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
            return;
        }
        Debug.Log("Play Card success");
        // Requests the round status right away instead of waiting for the next poll.
        StatusHandler.ForceStatusInBattle();
    }

    private void OnPlayCardError(string error)
    {
        // Transport failure: the lock is released so the card can be played again.
        isPlayCardLocked = false;
        Debug.Log("Play Card Error : " + error);
    }

    public void Forfeit()
    {
        API.DoSingleApiCall(new APICall("battles.quit", new Dictionary<string, object>()
        {
            { "id", currentBattle.ID }
        }, OnForfeitSuccess));
    }

    private void OnForfeitSuccess(Data data, ErrorsData errors) {
        if (errors != null && errors.HasErrors())
        {
            // Code 10 is retried 0.5 s later, at most five times. Other codes, or a sixth code 10,
            // fall through to a status request.
            if (errors.Errors[0].ErrorCode == 10 && currentForfeitTries < 5)
            {
                // Retry in a few moment
                currentForfeitTries++;
                LeanTween.delayedCall(0.5f, () =>
                {
                    Forfeit();
                });
            }
            else
            {
                // We are not able to know if we are really forfeit yet, get the status to close properly the battle if we are not in
                StatusHandler.GetStatusNow();
            }
            return;
        }
        // Dereferences BattleScene.Instance, so a battle scene is expected to exist when a forfeit
        // succeeds.
        currentForfeitTries = 0;
        BattleScene.Instance.OnResult();
    }

    private void GiveUpBattleFailed()
    {
        Debug.Log("Forfeit failed");
    }

    /// <summary>
    /// Matches on ID, not InBattleID. The player's cards are searched before the opponent's, and
    /// the method returns null when there is no battle or no match.
    /// </summary>
    public CardInBattle GetCardByID(int id)
    {
        if (currentBattle == null)
        {
            return null;
        }
        foreach (CardInBattle c in currentBattle.Player.CharacterList)
        {
            if (c.ID == id)
            {
                return c;
            }
        }
        foreach (CardInBattle c in currentBattle.Opponent.CharacterList)
        {
            if (c.ID == id)
            {
                return c;
            }
        }
        return null;
    }

    public bool IsFirstTutorial()
    {
        if (currentBattle == null)
        {
            return false;
        }
        // True only for a tutorial-rule battle whose TutorialDialogs list is null or empty.
        return Instance.CurrentBattle.BattleRuleID == ModesConfig.TUTORIAL && (Instance.CurrentBattle.TutorialDialogs == null || Instance.CurrentBattle.TutorialDialogs.Count < 1);
    }

    public bool IsFuryDisabledByWeather()
    {
        return currentBattle != null && currentBattle.BattleWeather != null && currentBattle.BattleWeather.ID == WeatherConfig.WEATHER.BLIZZARD;
    }

    public int GetFuryCost()
    {
        if (currentBattle != null && currentBattle.BattleWeather != null && currentBattle.BattleWeather.ID == WeatherConfig.WEATHER.AURORA_BOREALIS)
        {
            // The base fury cost is 3, and Aurora Borealis adds the weather's value; for example,
            // a value of 2 gives 5.
            return 3 + currentBattle.BattleWeather.Value;
        }
        return 3;
    }

    public bool CanReplayCard()
    {
        return currentBattle != null && currentBattle.BattleWeather != null && currentBattle.BattleWeather.ID == WeatherConfig.WEATHER.FULL_MOON;
    }

    public bool ShouldForceDaytime()
    {
        return currentBattle != null && currentBattle.BattleWeather != null && currentBattle.BattleWeather.ID == WeatherConfig.WEATHER.CYCLONE;
    }

    public bool ShouldForceNighttime()
    {
        // Full Moon both forces night here and allows replaying cards in CanReplayCard.
        return currentBattle != null && currentBattle.BattleWeather != null && (currentBattle.BattleWeather.ID == WeatherConfig.WEATHER.FULL_MOON || currentBattle.BattleWeather.ID == WeatherConfig.WEATHER.MAGNETIC_STORM || currentBattle.BattleWeather.ID == WeatherConfig.WEATHER.STORM || currentBattle.BattleWeather.ID == WeatherConfig.WEATHER.TORNADO);
    }

    public int MinimumPillzToPlay()
    {
        if (currentBattle != null && currentBattle.BattleWeather != null && currentBattle.BattleWeather.ID == WeatherConfig.WEATHER.WIND)
        {
            // Wind sets the minimum pillz to the weather's value; any other weather gives 0.
            return currentBattle.BattleWeather.Value;
        }
        return 0;
    }

    public int MaxRound()
    {
        if (currentBattle != null && currentBattle.BattleWeather != null && currentBattle.BattleWeather.ID == WeatherConfig.WEATHER.ASH_CLOUD)
        {
            return currentBattle.BattleWeather.Value;
        }
        // Ash Cloud replaces the default limit of 4 rounds with the weather's value.
        return 4;
    }

    public bool IsInActiveBattle()
    {
        return currentBattle != null && currentBattle.GameStatus == BattleConfig.GAMESTATUS.PLAYING;
    }
}
