/*
 * Shows the player's missions screen: it slides the header and footer in, loads missions and
 * season data, and lists the missions of one category. PostInitializeWithAnimationsDone fills the
 * shared missions dictionary once loading completes. Every later category or filter change
 * rebuilds the list from that cache through OnCategory, which does nothing until the data has
 * arrived. Season info is loaded after the missions, because its completion count reads that
 * dictionary. A coroutine then refreshes the countdown text once per real-time second.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MissionsView : View
{
    [Header("Loader")]
    [SerializeField] GameObject loaderGroup;

    [Header("Top group")]
    [SerializeField] RectTransform titleBackgroundRT;
    [SerializeField] RectTransform titleRT;
    [SerializeField] RectTransform topBtnsBar;

    [Header("Bottom group")]
    [SerializeField] RectTransform bottomBar;

    [Header("Missions")]
    [SerializeField] Transform missionsListLayout;
    [SerializeField] Transform missionsListFullLayout;
    [SerializeField] GameObject missionInListPrefab;

    [Header("Buttons")]
    [SerializeField] Image seasonBtn;
    [SerializeField] Image objectivesBtn;
    [SerializeField] Image legacyBtn;

    [SerializeField] GameObject unfoldGroup;
    [SerializeField] TextMeshProUGUI filterText;
    [SerializeField] GameObject seasonalFiltersGroup;
    [SerializeField] GameObject classicFiltersGroup;

    [Header("Filter buttons")]
    [SerializeField] Image seasonalShortBtnImg;
    [SerializeField] Image seasonalAverageBtnImg;
    [SerializeField] Image seasonalLongBtnImg;
    [SerializeField] Image classicDailyBtnImg;
    [SerializeField] Image classicWeeklyBtnImg;
    [SerializeField] Image classicPermanentBtnImg;

    [Header("Season")]
    [SerializeField] TextMeshProUGUI seasonName;
    [SerializeField] TextMeshProUGUI seasonTimer;
    [SerializeField] TextMeshProUGUI seasonLevel;
    [SerializeField] TextMeshProUGUI seasonMissionsCount;
    [SerializeField] GameObject unclaimedSeasonRewardsNotif;

    /// <summary>
    /// Missions grouped by category id, as supplied by MissionsHandler.LoadMissions; it stays null
    /// until the first load completes, and several methods check for that.
    /// </summary>
    Dictionary<int, List<PlayerMission>> missions = null;

    MissionSeason currentMissionSeason;
    SeasonPlayer currentSeasonPlayer;
    /// <summary>
    /// Holds one of the MissionsConfig category ids, or -1 when the objectives tab was chosen.
    /// </summary>
    int currentMissionCategory;
    /// <summary>
    /// Cycles through 0 (all), 1 (in progress) and 2 (completed); OnCategory uses it to skip
    /// missions.
    /// </summary>
    int currentFilterIndex;
    /// <summary>
    /// These two flags are one-shot requests set through the properties below before the view
    /// opens; they are read and cleared when the missions finish loading.
    /// </summary>
    bool shouldForceUnfinishedFilter = false;
    bool shouldForcePermanentFilter = false;
    Coroutine seasonTimerCr = null;

    #region mono
    /// <summary>
    /// While this is true, OnCategory puts the mission items under missionsListFullLayout instead
    /// of missionsListLayout.
    /// </summary>
    bool isFolded = true;

    public bool ShouldForceUnfinishedFilter { set => shouldForceUnfinishedFilter = value; }
    public bool ShouldForcePermanentFilter { set => shouldForcePermanentFilter = value; }

    #endregion

    protected override IEnumerator PreInitialize()
    {
        HomeScene.Instance.ShowMissionsBackground();
        // Leftover items are removed and the loader is shown before any data exists, so the
        // previous list never flashes while loading.
        ClearMissions();

        loaderGroup.SetActive(true);

        SoundMng.Instance.PlayMusic("music_home_loop", true, true, false, 1f);

        OnboardingMng.Instance.DoneFirstOnboardingStep();

        yield return null;
    }

    protected override IEnumerator PlayOnEnableAnimations()
    {
        var titleY = TweenUtils.MoveAnchorYByHeight(titleBackgroundRT, animationSpeed, true, Ease.OutQuad);
        var titleX = TweenUtils.MoveAnchorXByWidth(titleRT, animationSpeed, true, Ease.OutQuad);
        var topBtnsY = TweenUtils.MoveAnchorYByHeight(topBtnsBar, animationSpeed, true, Ease.OutQuad);
        var bottomY = TweenUtils.MoveAnchorYByHeight(bottomBar, animationSpeed, false, Ease.OutQuad);

        // Append followed by Joins makes all four slides start together, so the sequence lasts one
        // animationSpeed.
        var seq = DOTween.Sequence()
            .Append(titleY)
            .Join(titleX)
            .Join(bottomY)
            .Join(topBtnsY);

        yield return seq.WaitForCompletion();
    }

    protected override IEnumerator PostInitializeWithAnimationsDone()
    {
        MissionsHandler.LoadMissions((m) =>
        {
            loaderGroup.SetActive(false);
            missions = m;
            // The forced flags pick the starting category and filter and are then reset, so the
            // next opening falls back to the seasonal short category and the "All" filter.
            currentMissionCategory = shouldForcePermanentFilter ? MissionsConfig.CLASSIC_PERMANENT : MissionsConfig.SEASONAL_SHORT;
            currentFilterIndex = shouldForceUnfinishedFilter ? 1 : 0;
            shouldForcePermanentFilter = false;
            shouldForceUnfinishedFilter = false;

            // ApplyFilter ends in OnCategory, which builds the list; missions must be assigned
            // first or OnCategory returns early.
            ApplyFilter();

            // Season data is requested only after missions are stored, because DisplaySeasonInfos
            // iterates the missions dictionary.
            MissionsHandler.LoadSeasonInfos((season, seasonPlayer) =>
            {
                currentSeasonPlayer = seasonPlayer;
                currentMissionSeason = season;
                DisplaySeasonInfos(season, seasonPlayer);
            });
        });

        yield return null;
    }

    void DisplaySeasonInfos(MissionSeason season, SeasonPlayer seasonPlayer)
    {
        seasonName.text = season == null ? T._("No current season") : season.Title;
        // The same countdown text is built here and in SeasonTimer, so the label is filled at once
        // instead of after the first tick.
        seasonTimer.text = season == null ? "" : $"{TextUtils.GetTimerTextFromTimestamp(season.EndTimestamp, true, -1, true)} {T._("left")}";
        // The coroutine handle is kept in seasonTimerCr and passed by ref to
        // Coroutines.SecureStart.
        Coroutines.SecureStart(SeasonTimer(), ref seasonTimerCr);
        seasonLevel.text = seasonPlayer == null ? "-" : seasonPlayer.Level.ToString();
        int seasonMissionsTotal = 0;
        int seasonMissionsDone = 0;
        // Counts every mission in the three seasonal categories; for example, 3 done out of 10
        // renders as 3/<size=42>10</size>, with the total shown at a smaller rich-text size.
        foreach (KeyValuePair<int, List<PlayerMission>> p in missions)
        {
            if (p.Key == MissionsConfig.SEASONAL_SHORT || p.Key == MissionsConfig.SEASONAL_AVERAGE || p.Key == MissionsConfig.SEASONAL_LONG)
            {
                foreach (PlayerMission m in p.Value)
                {
                    seasonMissionsTotal++;
                    if (m.IsDone)
                        seasonMissionsDone++;
                }
            }
        }
        seasonMissionsCount.text = season == null ? "-" : $"{seasonMissionsDone}/<size=42>{seasonMissionsTotal}</size>";
        unclaimedSeasonRewardsNotif.SetActive(seasonPlayer != null && seasonPlayer.HasUnclaimedRewards);
    }

    public void RefreshSeasonNotification()
    {
        // Reloads season infos only to update the unclaimed-rewards badge; the stored season and
        // player are left unchanged.
        MissionsHandler.LoadSeasonInfos((season, seasonPlayer) =>
        {
            unclaimedSeasonRewardsNotif.SetActive(seasonPlayer != null && seasonPlayer.HasUnclaimedRewards);
        });
    }

    public void OnBack() => HomeScene.Instance.OnHome(false);

    void ClearMissions()
    {
        foreach (Transform child in missionsListLayout)
        {
            // Destroy takes effect at the end of the frame, so enumerating the children while
            // destroying them does not skip any.
            Destroy(child.gameObject);
        }

        // A normalized position of 1 is the top of the scroll view, so a rebuilt list starts
        // scrolled up. Passing true also finds the ScrollRect when it sits on an inactive object.
        missionsListLayout.GetComponentInParent<ScrollRect>(true).verticalNormalizedPosition = 1f;

        foreach (Transform child in missionsListFullLayout)
        {
            Destroy(child.gameObject);
        }

        missionsListFullLayout.GetComponentInParent<ScrollRect>(true).verticalNormalizedPosition = 1f;

    }

    public void OnFilter()
    {
        currentFilterIndex++;
        // Wraps after 2, so repeated presses go All, In progress, Completed, All.
        if (currentFilterIndex > 2)
        {
            currentFilterIndex = 0;
        }

        ApplyFilter();
    }

    void ApplyFilter()
    {
        switch (currentFilterIndex)
        {
            case 0:
                // Each case expects a Translatable component on filterText; the label is set
                // through it so it gets translated.
                filterText.GetComponent<Translatable>().T_Start("All").Translate();
                break;
            case 1:
                filterText.GetComponent<Translatable>().T_Start("In progress").Translate();
                break;
            case 2:
                filterText.GetComponent<Translatable>().T_Start("Completed").Translate();
                break;
        }

        // Re-running the current category rebuilds the list with the new filter applied.
        OnCategory(currentMissionCategory);
    }

    public void RefreshButtons()
    {
        // Every tab is first reset to a transparent background with a white label; then only the
        // tab that matches the current category is made opaque with a black label.
        seasonBtn.color = new Color(1f, 1f, 1f, 0f);
        seasonBtn.GetComponentInChildren<TextMeshProUGUI>().color = Color.white;
        objectivesBtn.color = new Color(1f, 1f, 1f, 0f);
        objectivesBtn.GetComponentInChildren<TextMeshProUGUI>().color = Color.white;
        legacyBtn.color = new Color(1f, 1f, 1f, 0f);
        legacyBtn.GetComponentInChildren<TextMeshProUGUI>().color = Color.white;
        if (currentMissionCategory == MissionsConfig.SEASONAL_SHORT || currentMissionCategory == MissionsConfig.SEASONAL_AVERAGE || currentMissionCategory == MissionsConfig.SEASONAL_LONG)
        {
            seasonBtn.color = new Color(1f, 1f, 1f, 1f);
            seasonBtn.GetComponentInChildren<TextMeshProUGUI>().color = Color.black;
        }
        else if (currentMissionCategory == -1)
        {
            objectivesBtn.color = new Color(1f, 1f, 1f, 1f);
            objectivesBtn.GetComponentInChildren<TextMeshProUGUI>().color = Color.black;
        }
        else if (currentMissionCategory == MissionsConfig.CLASSIC_DAILY || currentMissionCategory == MissionsConfig.CLASSIC_WEEKLY || currentMissionCategory == MissionsConfig.CLASSIC_PERMANENT)
        {
            legacyBtn.color = new Color(1f, 1f, 1f, 1f);
            legacyBtn.GetComponentInChildren<TextMeshProUGUI>().color = Color.black;
        }
        // Sub-filter buttons use the same scheme: opaque white only for the exact current
        // category, fully transparent otherwise.
        seasonalShortBtnImg.color = currentMissionCategory == MissionsConfig.SEASONAL_SHORT ? Color.white : new Color(1f, 1f, 1f, 0f);
        seasonalAverageBtnImg.color = currentMissionCategory == MissionsConfig.SEASONAL_AVERAGE ? Color.white : new Color(1f, 1f, 1f, 0f);
        seasonalLongBtnImg.color = currentMissionCategory == MissionsConfig.SEASONAL_LONG ? Color.white : new Color(1f, 1f, 1f, 0f);
        classicDailyBtnImg.color = currentMissionCategory == MissionsConfig.CLASSIC_DAILY ? Color.white : new Color(1f, 1f, 1f, 0f);
        classicWeeklyBtnImg.color = currentMissionCategory == MissionsConfig.CLASSIC_WEEKLY ? Color.white : new Color(1f, 1f, 1f, 0f);
        classicPermanentBtnImg.color = currentMissionCategory == MissionsConfig.CLASSIC_PERMANENT ? Color.white : new Color(1f, 1f, 1f, 0f);
    }

    public void OnCategory(int missionCategory)
    {
        // Button clicks that arrive while the first load is still running are ignored here.
        if (missions == null)
            return;

        currentMissionCategory = missionCategory;

        // Each filter row is shown only for its own group, so for -1 or any other id both rows are
        // hidden.
        seasonalFiltersGroup.SetActive(currentMissionCategory == MissionsConfig.SEASONAL_SHORT || currentMissionCategory == MissionsConfig.SEASONAL_AVERAGE || currentMissionCategory == MissionsConfig.SEASONAL_LONG);
        classicFiltersGroup.SetActive(currentMissionCategory == MissionsConfig.CLASSIC_DAILY || currentMissionCategory == MissionsConfig.CLASSIC_WEEKLY || currentMissionCategory == MissionsConfig.CLASSIC_PERMANENT);

        RefreshButtons();
        ClearMissions();

        // A category missing from the dictionary just leaves the list empty after ClearMissions.
        if (missions.ContainsKey(currentMissionCategory))
        {
            foreach (PlayerMission pm in missions[currentMissionCategory])
            {
                // Filter 1 hides finished missions and filter 2 hides unfinished ones; filter 0
                // keeps all of them.
                if (currentFilterIndex == 1 && pm.IsDone
                    || currentFilterIndex == 2 && !pm.IsDone)
                    continue;

                // The false argument keeps the prefab's local layout values instead of its world
                // position, which suits layout groups.
                GameObject go = Instantiate(missionInListPrefab, isFolded ? missionsListFullLayout : missionsListLayout, false);
                go.GetComponent<MissionInListPrefab>().SetMission(pm, false, null);
            }
        }
    }

    public void OnSeasonalShort() => OnCategory(MissionsConfig.SEASONAL_SHORT);
    public void OnSeasonalAverage() => OnCategory(MissionsConfig.SEASONAL_AVERAGE);
    public void OnSeasonalLong() => OnCategory(MissionsConfig.SEASONAL_LONG);
    /// <summary>
    /// This sets the objectives marker and opens the objective list elsewhere, without rebuilding
    /// this view's list. RefreshButtons is not called here.
    /// </summary>
    public void OnObjectives()
    {
        currentMissionCategory = -1;
        ProgressedMissionsView.Instance.ShowObjectiveList();
    }
    public void OnClassicDaily() => OnCategory(MissionsConfig.CLASSIC_DAILY);
    public void OnClassicWeekly() => OnCategory(MissionsConfig.CLASSIC_WEEKLY);
    public void OnClassicPermanent() => OnCategory(MissionsConfig.CLASSIC_PERMANENT);

    public void OpenSeasonPopup()
    {
        // The popup opens only after season data has loaded with a current season.
        if (currentMissionSeason != null)
            SeasonLevelPopupView.Instance.Show(currentMissionSeason, currentSeasonPlayer);
    }

    IEnumerator SeasonTimer()
    {
        // The loop ends once the object is destroyed or deactivated. WaitForSecondsRealtime keeps
        // ticking even when Time.timeScale is zero.
        while (this != null && this.gameObject != null && this.gameObject.activeSelf)
        {
            if (currentMissionSeason == null)
            {
                seasonTimer.text = "";
            }
            else if (currentMissionSeason.EndTimestamp > AcuteUtils.Timestamp)
            {
                seasonTimer.text = currentMissionSeason == null ? "" : $"{TextUtils.GetTimerTextFromTimestamp(currentMissionSeason.EndTimestamp, true, -1, true)} {T._("left")}";
            }
            else
            {
                seasonTimer.text = "";
            }
            yield return new WaitForSecondsRealtime(1f);
        }
    }

    public void OnMoreInfos()
    {
        // The login query parameters from LinkURL are joined to the rules address, and a question
        // parameter is appended.
        LinkURL.OpenURL("https://www.game.example/game/rules/" + LinkURL.GetWebLoginParams() + "&question=93", false);
    }

    /// <summary>
    /// Scans every category in order and returns the first PlayerMission whose Mission.ID matches.
    /// It returns null before loading or when no mission has that id.
    /// </summary>
    public PlayerMission GetMissionByID(int id)
    {
        if (missions == null)
            return null;

        foreach (KeyValuePair<int, List<PlayerMission>> p in missions)
        {
            foreach (PlayerMission mission in p.Value)
            {
                if (mission.Mission.ID == id)
                {
                    return mission;
                }
            }
        }

        return null;
    }
}
