/*
 * Drives the middle strip of winrate widgets during a rift round and times the end-of-round damage
 * display. RefreshWinrates copies the current rift's winrates into the widgets in order, and
 * ShowResult marks a single widget. ShowTotalDamages moves the widgets away, then hands off to the
 * transition titles and to the opponent or player panel. The round helpers turn a list of
 * per-fight results into a verdict, a count of wins or a perfect flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MiddleInfosInRiftUI : MonoBehaviour
{
    #region Fields
    [Header("Middle Zone")]
    [SerializeField] GameObject middleZone;
    [SerializeField] List<MiddleWinratePrefab> winrates;

    [Header("FXs Prefabs")]
    [SerializeField] GameObject hitLifeProjectilePrefab;
    #endregion

    #region Public Methods
    public void ShowMiddleZone(bool hideTopArrows = false)
    {
        foreach(var wrPrefab in winrates) {
            wrPrefab.Show(hideTopArrows);
        }
    }

    public void HideMiddleZone()
    {
        foreach (var wrPrefab in winrates) {
            wrPrefab.Hide();
        }
    }

    public void RefreshWinrates(bool delayed)
    {
        // The counter starts at 0 on each call and goes up inside the callback, so the n-th rift
        // winrate lands in the n-th widget, which also gets its index.
        int i = 0;
        LeanTween.delayedCall(delayed ? 0.5f : 0f, () => {
            foreach (var wr in RiftMng.Instance.CurrentRift.Winrates) {
                winrates[i].SetWinrate(wr, i);
                i++;
            }
        });
    }

    public void ShowResult(bool result, int i)
    {
        winrates[i].ShowResult(result);
    }

    public void ShowTotalDamages(List<bool> results, int damages, bool isKO, Action onDamagesShown)
    {
        foreach (var wr in winrates)
            wr.MoveTo(new Vector3(0, 3, 0));

        // At 0.4 s this shows the KO text or the win or loss title, at 0.8 s the losing side is
        // hit, and at 2.5 s the callback runs. The KO return only skips the hide and title step,
        // so the hit still plays.
        LeanTween.delayedCall(0.4f, () =>
        {
            if (isKO)
            {
                GenericFXsUI.Instance.SpawnFadingTextFromWorldPosition("KO", 
                    true, GenericFXsUI.TEXT_COLOR.HIT_LIFE, 
                    Vector3.zero, 3f, 5);
                return;
            }

            for (int i = 0; i < 7; i++) {
                winrates[i].Hide();
            }

            // On a loss the damage value can be negative, so Mathf.Abs gives the positive amount
            // that is shown and applied.
            if (HasWonRound(results))
                RiftScene.Instance.TransitionTitlesInRiftUI.ShowWinTransition(damages, null);
            else 
                RiftScene.Instance.TransitionTitlesInRiftUI.ShowLostTransition(Mathf.Abs(damages), null);
        });

        LeanTween.delayedCall(0.8f, () => {
            if (HasWonRound(results))
                RiftScene.Instance.OpponentInRiftUI.HitOpponent(damages);
            else
                RiftScene.Instance.PlayerInRiftUI.HitPlayer(Mathf.Abs(damages));
        });
        
        LeanTween.delayedCall(2.5f, () =>
        {
            onDamagesShown?.Invoke();
        });
    }

    public int GetRoundDamages(List<int> damages)
    {
        int totalDamages = 0;
        foreach(int damage in damages)
            totalDamages += damage;
        return totalDamages;
    }

    public bool HasWonRound(List<bool> results)
    {
        // Each win adds one and each loss takes one away, so only a strict majority wins. [true,
        // true, false] scores 1 and returns true, [true, false] scores 0 and returns false, and an
        // empty list returns false.
        int score = 0;
        foreach(bool result in results)
        {
            if (result) score++;
            else score--;
        }
        return (score > 0);
    }

    public bool HasPerfect(List<bool> results)
    {
        // An empty list has no loss, so it counts as perfect.
        foreach(bool result in results)
        {
            if (!result)
            {
                return false;
            }
        }

        return true;
    }

    public int RoundsWon(List<bool> results)
    {
        int rw = 0;
        foreach (bool result in results)
        {
            if (result)
            {
                rw++;
            }
        }

        return rw;
    }
    #endregion
}
