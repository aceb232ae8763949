/*
 * Shows the end-of-battle screen. SetResult stores a Result once, shows any timeout or left-game
 * popup, then calls Refresh. Refresh stops the battle audio, reloads the player to animate the XP
 * bar and any league change, fills both player panels, and picks which banner and buttons are
 * visible. It then starts the AnimateResult coroutine, which plays the entrance tweens, spawns
 * rewards one by one, and ends with a ranking list, an EFC or tourney message, survivor icons or a
 * counting score. The shared result field is read by OnMenu, OnNewMessage, OnFollow and
 * OnMissionProgress, so SetResult must run before any of them.
 */
using System;
using UnityEngine;
using TMPro;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class ResultUI : MonoBehaviour
{
    /// <summary>
    /// Each of the three result texts must carry a TextMeshProUGUI, which Refresh reads so the
    /// chosen one can be animated.
    /// </summary>
    [Header("Elements")]
    [SerializeField]
    GameObject winText = null;
    [SerializeField]
    GameObject drawText = null;
    [SerializeField]
    GameObject loseText = null;
    /// <summary>
    /// Needs a TextMeshProUGUI; it is shown only when AnimateResult is told there was a tie break.
    /// </summary>
    [SerializeField]
    GameObject tieBreakText = null;

    [Header("Player")]
    [SerializeField]
    GameObject playerGroup = null;
    [SerializeField]
    AvatarPrefab playerAvatarPrefab = null;
    [SerializeField]
    TextMeshProUGUI playerName = null;
    [SerializeField]
    TextMeshProUGUI playerGrade = null;
    [SerializeField]
    TextMeshProUGUI playerGuild = null;
    [SerializeField]
    TextMeshProUGUI playerLife = null;
    [SerializeField]
    TextMeshProUGUI playerLevel = null;
    [SerializeField]
    Image playerFlagImg = null;
    [SerializeField]
    Image playerWonImg = null;
    [SerializeField]
    Image playerLostImg = null;

    [Header("Opponent")]
    [SerializeField]
    GameObject opponentGroup = null;
    [SerializeField]
    AvatarPrefab opponentAvatarPrefab = null;
    [SerializeField]
    TextMeshProUGUI opponentName = null;
    [SerializeField]
    TextMeshProUGUI opponentGrade = null;
    [SerializeField]
    TextMeshProUGUI opponentGuild = null;
    [SerializeField]
    TextMeshProUGUI opponentLife = null;
    [SerializeField]
    TextMeshProUGUI opponentLevel = null;
    [SerializeField]
    Image opponentFlagImg = null;
    [SerializeField]
    Image opponentWonImg = null;
    [SerializeField]
    Image opponentLostImg = null;

    [Header("Infos zone")]
    [SerializeField]
    GameObject infosBg = null;
    [SerializeField]
    GameObject noInfosBg = null;
    [SerializeField]
    Image characterImg = null;

    /// <summary>
    /// rewardsLayout must sit two levels below a ScrollRect, which AnimateResult scrolls after
    /// spawning the rewards.
    /// </summary>
    [Header("Rewards zone")]
    [SerializeField]
    Transform rewardsLayout = null;
    [SerializeField]
    GameObject rewardResultPrefab = null;
    [SerializeField]
    GameObject cardUIPrefab = null;

    /// <summary>
    /// scoreText must carry a BounceEffect; it is reused for the score, the lives line, the EFC
    /// notice and the tourney timer.
    /// </summary>
    [Header("Score zone")]
    [SerializeField]
    TextMeshProUGUI scoreLabelText = null;
    [SerializeField]
    TextMeshProUGUI scoreText = null;
    [SerializeField]
    TextMeshProUGUI rankingLabelText = null;
    [SerializeField]
    Transform rankingLayout = null;
    [SerializeField]
    GameObject resultRankingLinePrefab = null;
    [SerializeField]
    GameObject resultRankingSeparatorPrefab = null;

    [Header("Buttons Zone")]
    [SerializeField]
    GameObject buttonsGroup = null;
    [SerializeField]
    GameObject fightBtn = null;
    [SerializeField]
    GameObject backBtn = null;
    [SerializeField]
    Image followImg = null;
    [SerializeField]
    Image unfollowImg = null;
    [SerializeField]
    Image followWebGLImg = null;
    [SerializeField]
    Image unfollowWebGLImg = null;
    [SerializeField]
    GameObject missionProgressBtn = null;

    [Header("Mission progress zone")]
    [SerializeField]
    MotionPopup missionProgressMotionPopup = null;
    [SerializeField]
    GameObject missionInListPrefab = null;
    [SerializeField]
    Transform missionsLayout = null;

    [Header("Xp Group")]
    [SerializeField]
    GameObject xpGroup = null;
    [SerializeField]
    TextMeshProUGUI xpGainText = null;
    [SerializeField]
    TextMeshProUGUI xpText = null;
    /// <summary>
    /// The gauge's parent must have an Image, whose sprite is swapped along with the bar's for
    /// levels above 1000.
    /// </summary>
    [SerializeField]
    Image xpGauge = null;

    [Header("Xp Sprites")]
    [SerializeField]
    private Sprite normalXpBarSprite = null;
    [SerializeField]
    private Sprite ultraXpBarSprite = null;
    [SerializeField]
    private Sprite normalXpBarBgSprite = null;
    [SerializeField]
    private Sprite ultraXpBarBgSprite = null;
    [SerializeField]
    private Material ultraXpBarMat = null;

    [Header("Survivor")]
    [SerializeField]
    Transform survivorScoreLayout = null;
    /// <summary>
    /// Needs an Image for the fill and at least one child, which ShowSurvivorScore toggles per
    /// icon.
    /// </summary>
    [SerializeField]
    GameObject survivorScorePrefab = null;


    /// <summary>
    /// Set once by SetResult and read by Refresh, the coroutine and the button handlers.
    /// </summary>
    Result result = null;
    /// <summary>
    /// Guards SetResult so only the first result is shown; nothing in this class clears it.
    /// </summary>
    bool isResultAlreadyLoaded = false;
    /// <summary>
    /// Opponent follow state, taken from the battle data and then flipped by the OnFollow
    /// callbacks.
    /// </summary>
    bool isOpponentFriend = false;
    /// <summary>
    /// When false, the tie-break banner stays hidden even if both lives are equal.
    /// </summary>
    bool isFightProperlyFinished;
    /// <summary>
    /// Handle of the running AnimateResult, kept so that OnDisable can stop it.
    /// </summary>
    Coroutine animateResultCr;


    /// <summary>
    /// Undoes what AnimateResult may have set up while the screen was shown: the tourney timer
    /// handler and the running coroutine. This stops either of them from touching the UI after it
    /// is disabled. The unsubscribe runs whether or not the TOURNEY branch ever added the handler.
    /// </summary>
    public void OnDisable()
    {
        var tp = TourneyMng.Instance;
        tp.OnTournamentPeriodDecreased -= RefreshTourneyTimer;

        Coroutines.SecureStop(ref animateResultCr);
    }

    /// <summary>
    /// Entry point for showing a result. The flag turns every call after the first into a no-op for
    /// this component's lifetime. Order matters: the object is activated before Refresh starts a
    /// coroutine on it, and result is stored before ShowStatusInfos and Refresh, which both read
    /// it.
    /// </summary>
    public void SetResult(Result r, bool fightProperlyFinished)
    {
        if (isResultAlreadyLoaded)
            return;

        this.isFightProperlyFinished = fightProperlyFinished;

        InitBattleHandler.StopMusicSpawn(); // dont keep spawning on result
        // Close any card inspec open
        if (BattleScene.Instance.CardInBattleZoomedUI.IsInfoOrPillzboxOpen())
            BattleScene.Instance.CardInBattleZoomedUI.CloseZoom();

        isResultAlreadyLoaded = true;

        this.gameObject.SetActive(true);

        this.result = r;

        ShowStatusInfos();

        Refresh();
    }

    /// <summary>
    /// Only the TIMEOUT and LEFT statuses produce a popup. For a timeout, "win" means the opponent
    /// ran out of time, and any other result (lose or draw) is blamed on the local player. For
    /// LEFT, only a "win" gets a popup; other results show nothing.
    /// </summary>
    void ShowStatusInfos()
    {
        if (BattleMng.Instance.CurrentBattle.GameStatus == BattleConfig.GAMESTATUS.TIMEOUT)
        {
            if (result.GameResult.Equals("win"))
                GenericPopupView.Instance.Show(T._("Battle Timeout"), T._("Your opponent didn't play on time"));
            else
                GenericPopupView.Instance.Show(T._("Battle Timeout"), T._("You didn't play on time"));
        }
        else if (BattleMng.Instance.CurrentBattle.GameStatus == BattleConfig.GAMESTATUS.LEFT)
        {
            if (result.GameResult.Equals("win"))
                GenericPopupView.Instance.Show(T._("Battle Left"), T._("Your opponent left the game"));
        }
    }

    /// <summary>
    /// Fills the static part of the screen from result, then hands the timed part to AnimateResult.
    /// The XP and league block runs inside the LoadPlayer callback, so it uses the reloaded player
    /// data. Everything after that call runs at once, without waiting for the load.
    /// </summary>
    public void Refresh()
    {
        SoundMng.Instance.StopMusic();
        SoundMng.Instance.StopAmbience();
        SoundMng.Instance.StopWeather();

        PlayerMng.Instance.LoadPlayer(gameObject, () => {
            // XP popup timeline: the popup is hidden at scale zero, filled and popped in after 1
            // s, and shrunk away 2 s later. Each delayed callback first checks that this component
            // still exists and is active, since the screen may have closed meanwhile. Unity's ==
            // reports a destroyed object as null.
            xpGroup.transform.localScale = Vector3.zero;
            LeanTween.delayedCall(1, () => {
                if (this == null || gameObject == null || !gameObject.activeSelf)
                    return;

                // Shows "Level up" when the level rose during the battle; otherwise shows the XP
                // gained, e.g. OldXP 40 and CurrentLevelPoints 65 give "+25".
                xpGainText.text = PlayerMng.Instance.Player.OldLevel < PlayerMng.Instance.Player.LevelNumber ? T._("Level up") : "+" + (PlayerMng.Instance.Player.CurrentLevelPoints - PlayerMng.Instance.Player.OldXP).ToString();
                xpText.text = PlayerMng.Instance.Player.CurrentLevelPoints.ToString() + "/" + PlayerMng.Instance.Player.NextLevelPoints.ToString() + " xp";
                // Fill is the fraction of the current level done, e.g. 65 of 100 points gives
                // 0.65.
                xpGauge.fillAmount = (float)PlayerMng.Instance.Player.CurrentLevelPoints / (float)PlayerMng.Instance.Player.NextLevelPoints;
                // Levels above 1000 switch the bar, its background (the parent Image) and its
                // material to the ultra variants. At 1000 or below, the material is cleared to the
                // default.
                xpGauge.transform.parent.GetComponent<Image>().sprite = PlayerMng.Instance.Player.LevelNumber > 1000 ? ultraXpBarBgSprite : normalXpBarBgSprite;
                xpGauge.sprite = PlayerMng.Instance.Player.LevelNumber > 1000 ? ultraXpBarSprite : normalXpBarSprite;
                xpGauge.material = PlayerMng.Instance.Player.LevelNumber > 1000 ? ultraXpBarMat : null;
                LeanTween.scale(xpGroup, Vector3.one, 0.5f).setEase(LeanTweenType.easeOutElastic);
                LeanTween.delayedCall(2, () => {
                    if (this == null || gameObject == null || !gameObject.activeSelf)
                        return;

                    LeanTween.scale(xpGroup, Vector3.zero, 0.5f).setEase(LeanTweenType.easeInElastic);
                });
            });

            // When the league changed, the rank-up animation plays from the old league to the new
            // one. SyncLeague is called after starting it so the header picks up the new league.
            if (PlayerMng.Instance.Player.OldEFCLeague != PlayerMng.Instance.Player.EFCleague)
            {
                GenericFXsUI.Instance.ShowRankUpAnim(PlayerMng.Instance.Player.OldEFCLeague, PlayerMng.Instance.Player.EFCleague, null);
                PlayerMng.Instance.Player.SyncLeague(); // set the new header league
            }
        });

        TextMeshProUGUI currentResultText = null;

        // A tie break is shown when both lives are equal but the game still has a winner, e.g. 3
        // vs 3 with "win". Draws never get one, and neither does a fight that did not finish
        // properly.
        bool hasTieBreak = result.PlayerInBattle.Life == result.OpponentInBattle.Life && (result.GameResult.Equals("win") || result.GameResult.Equals("lose"));
        if (!isFightProperlyFinished)
            hasTieBreak = false;

        // Any GameResult other than "win" or "lose" is treated as a draw, which hides all four won
        // and lost badges.
        switch (result.GameResult)
        {
            case "win":
                winText.SetActive(true);
                currentResultText = winText.GetComponent<TextMeshProUGUI>();
                SoundMng.Instance.PlaySFX("result_won_*", 1);

                playerWonImg.gameObject.SetActive(true);
                playerLostImg.gameObject.SetActive(false);
                opponentWonImg.gameObject.SetActive(false);
                opponentLostImg.gameObject.SetActive(true);
                break;
            case "lose":
                loseText.SetActive(true);
                currentResultText = loseText.GetComponent<TextMeshProUGUI>();
                SoundMng.Instance.PlaySFX("result_lost_*", 1);

                playerWonImg.gameObject.SetActive(false);
                playerLostImg.gameObject.SetActive(true);
                opponentWonImg.gameObject.SetActive(true);
                opponentLostImg.gameObject.SetActive(false);
                break;
            default:
                drawText.SetActive(true);
                currentResultText = drawText.GetComponent<TextMeshProUGUI>();
                SoundMng.Instance.PlaySFX("result_draw", 1);

                playerWonImg.gameObject.SetActive(false);
                playerLostImg.gameObject.SetActive(false);
                opponentWonImg.gameObject.SetActive(false);
                opponentLostImg.gameObject.SetActive(false);
                break;
        }

        // The tutorial offers only the back button instead of a new fight. During the first
        // onboarding fight, that button also pulses.
        if (ResultBattleHandler.LastBattleRuleID == ModesConfig.TUTORIAL)
        {
            fightBtn.SetActive(false);
            backBtn.SetActive(true);
            if (OnboardingMng.Instance.InFirstFight)
                HighlightBackBtn();
        }
        else
        {
            fightBtn.SetActive(true);
            backBtn.SetActive(false);
        }

        // Each avatar is set from its Result player, and then its picture is loaded from
        // PictureURL into the avatar image.
        playerAvatarPrefab.SetPlayer(result.Player);
        ImageAPI.LoadImage(gameObject, result.Player.PictureURL, playerAvatarPrefab.AvatarImg);

        opponentAvatarPrefab.SetPlayer(result.Opponent);
        ImageAPI.LoadImage(gameObject, result.Opponent.PictureURL, opponentAvatarPrefab.AvatarImg);

        playerName.text = result.Player.Name;
        playerGrade.text = result.Player.Grade;
        playerLevel.text = "Lvl " + result.Player.DisplayedLevel;
        // Levels above 1000 get a pale yellow label and others get purple; the opponent's label
        // below follows the same rule.
        playerLevel.color = result.Player.LevelNumber > 1000 ? new Color32(255, 254, 133, 255) : new Color32(169, 0, 255, 255);
        if (result.Player.Club != null)
            playerGuild.GetComponent<Translatable>().X_Start(result.Player.Club.Name).Translate();
        else            
            playerGuild.GetComponent<Translatable>().T_Start("No club").Translate();

        // Flags load from Resources under Flags/ using the upper-cased country code. If there is
        // no country or no matching sprite, the image is made fully transparent rather than shown
        // empty.
        if (result.Player.Country != null)
        {
            playerFlagImg.sprite = Resources.Load<Sprite>("Flags/" + result.Player.Country.ToUpper());
            if (playerFlagImg.sprite == null)
            {
                Debug.Log("Flag not supported : " + result.Player.Country);

                playerFlagImg.color = new Color(1, 1, 1, 0);
            }
        }
        else
        {
            playerFlagImg.color = new Color(1, 1, 1, 0);
        }

        opponentName.text = result.Opponent.Name;
        opponentGrade.text = result.Opponent.Grade;
        opponentLevel.text = "Lvl " + result.Opponent.DisplayedLevel;
        opponentLevel.color = result.Opponent.LevelNumber > 1000 ? new Color32(255, 254, 133, 255) : new Color32(169, 0, 255, 255);
        // NPC opponents get an empty club label and, when a country is set, the fixed WO flag
        // instead of a country flag.
        if (result.Opponent.IsNPC)
            opponentGuild.GetComponent<Translatable>().X_Start("").Translate();
        else if (result.Opponent.Club != null)
            opponentGuild.GetComponent<Translatable>().X_Start(result.Opponent.Club.Name).Translate();
        else
            opponentGuild.GetComponent<Translatable>().T_Start("No club").Translate();

        if (result.Opponent.Country != null)
        {
            if (result.Opponent.IsNPC)
            {
                opponentFlagImg.sprite = Resources.Load<Sprite>("Flags/WO");
            }
            else
            {
                opponentFlagImg.sprite = Resources.Load<Sprite>("Flags/" + result.Opponent.Country.ToUpper());
                if (opponentFlagImg.sprite == null)
                {
                    Debug.Log("Flag not supported : " + result.Opponent.Country);

                    opponentFlagImg.color = new Color(1, 1, 1, 0);
                }
            }
        }
        else
        {
            opponentFlagImg.color = new Color(1, 1, 1, 0);
        }

        // Social buttons are hidden for NPC opponents. Follow state starts from the battle data
        // and is then tracked in isOpponentFriend by OnFollow. The mission button appears only
        // when at least one mission progressed.
        buttonsGroup.SetActive(!result.Opponent.IsNPC);
        isOpponentFriend = result.OpponentInBattle.Followed;
        followImg.gameObject.SetActive(!isOpponentFriend);
        unfollowImg.gameObject.SetActive(isOpponentFriend);
        missionProgressBtn.SetActive(result.MissionsProgressed.Count > 0);

        // && binds tighter than ||. So the infos panel shows when the score is neither "0" nor
        // empty, or when there is at least one reward; otherwise a mode character fills the empty
        // panel.
        if (!result.Score.Equals("0") && !result.Score.Equals("") || result.Rewards != null && result.Rewards.Count > 0)
        {
            infosBg.SetActive(true);
            noInfosBg.SetActive(false);
        }
        else
        {
            infosBg.SetActive(false);
            noInfosBg.SetActive(true);

            // Set the correct bg image and adjust the scale
            characterImg.sprite = BattleRulesMng.Instance.GetBattleRuleCharacter(ResultBattleHandler.LastBattleRuleID);
            // A negative x mirrors the character horizontally and the magnitude sets its size per
            // mode. Modes not listed fall back to a mirrored scale of 1.
            if (ResultBattleHandler.LastBattleRuleID == ModesConfig.FREE_FIGHT)
                characterImg.transform.localScale = new Vector3(-1.25f, 1.25f, 1.25f);
            else if (ResultBattleHandler.LastBattleRuleID == ModesConfig.TRAINING)
                characterImg.transform.localScale = new Vector3(1f, 1f, 1f);
            else if (ResultBattleHandler.LastBattleRuleID == ModesConfig.EFC)
                characterImg.transform.localScale = new Vector3(-1.1f, 1.1f, 1.1f);
            else if (ResultBattleHandler.LastBattleRuleID == ModesConfig.SURVIVOR)
                characterImg.transform.localScale = new Vector3(1f, 1f, 1f);
            else if (ResultBattleHandler.LastBattleRuleID == ModesConfig.EVENTS)
                characterImg.transform.localScale = new Vector3(1f, 1f, 1f);
            else if (ResultBattleHandler.LastBattleRuleID == ModesConfig.TUTORIAL)
                characterImg.transform.localScale = new Vector3(1.25f, 1.25f, 1.25f);
            else if (ResultBattleHandler.LastBattleRuleID == ModesConfig.TOURNEY)
                characterImg.transform.localScale = new Vector3(-1.1f, 1.1f, 1.1f);
            else if (ResultBattleHandler.LastBattleRuleID == ModesConfig.RIFT)
                characterImg.transform.localScale = new Vector3(-1.1f, 1.1f, 1.1f);
            else 
                characterImg.transform.localScale = new Vector3(-1f, 1f, 1f);
        }

        // The handle is stored in animateResultCr so that OnDisable can stop this coroutine.
        Coroutines.SecureStart(AnimateResult(currentResultText, hasTieBreak), ref animateResultCr);
    }

    /// <summary>
    /// Plays the result sequence over time. The banner and tie-break tweens are scheduled first,
    /// then waits stagger the player panels, life counters and reward items. Finally one of the
    /// score layouts is chosen. The waits before the rewards add up to 1.15 s (0.5 + 0.2 + 0.2 +
    /// 0.25).
    /// </summary>
    IEnumerator AnimateResult(TextMeshProUGUI currentResultText, bool hasTieBreak)
    {
        #region Entrance animations
        // TEXT ///////////
        currentResultText.alpha = 0;
        // The banner starts invisible at 15 times its size. After 0.1 s it fades in and shrinks to
        // normal over 0.3 s, then shakes the first ShakeThis found under this object.
        currentResultText.transform.localScale = Vector3.one * 15;
        LeanTween.delayedCall(0.1f, delegate ()
        {
            TweenUtils.AlphaText(currentResultText, 1, 0.3f);
            LeanTween.scale(currentResultText.gameObject, Vector3.one, 0.3f).setOnComplete(() =>
            {
                GetComponentInChildren<ShakeThis>().Shake(8, 0.3f);
            });
        });

        // tie break text
        tieBreakText.SetActive(hasTieBreak);
        // The tie-break line uses the same zoom-in, starting at 0.2 s but slower (0.55 s) and with
        // a weaker shake, so it lands just after the banner.
        if (hasTieBreak)
        {
            var tieBreakTextUI = tieBreakText.GetComponent<TextMeshProUGUI>();
            tieBreakTextUI.alpha = 0;
            tieBreakTextUI.transform.localScale = Vector3.one * 15;
            LeanTween.delayedCall(0.2f, delegate ()
            {
                TweenUtils.AlphaText(tieBreakTextUI, 1, 0.55f);
                LeanTween.scale(tieBreakTextUI.gameObject, Vector3.one, 0.55f).setOnComplete(() =>
                {
                    GetComponentInChildren<ShakeThis>().Shake(5, 0.3f);
                });
            });
        }

        // PLAYERS ///////////
        playerGroup.transform.localScale = Vector3.zero;
        opponentGroup.transform.localScale = Vector3.zero;
        // Lives and score are reset before the panels pop in, so the count-up starts from zero.
        // The opponent's panel and count trail the player's by 0.2 s.
        playerLife.text = "0";
        opponentLife.text = "0";
        scoreText.text = "";
        yield return new WaitForSeconds(0.5f);
        LeanTween.scale(playerGroup, Vector3.one, 0.2f);
        yield return new WaitForSeconds(0.2f);
        LeanTween.scale(opponentGroup, Vector3.one, 0.2f);
        TweenUtils.CountFromTo(playerLife, 0, result.PlayerInBattle.Life, 0.5f);
        yield return new WaitForSeconds(0.2f);
        TweenUtils.CountFromTo(opponentLife, 0, result.OpponentInBattle.Life, 0.5f);
        yield return new WaitForSeconds(0.25f);

        // REWARDS ///////////
        foreach (var reward in result.Rewards ?? new List<Reward>())
        {
            if (reward.Card != null)
            {
                var cardUI = Instantiate(cardUIPrefab, rewardsLayout, false);
                cardUI.transform.localScale = Vector3.zero;
                LeanTween.scale(cardUI, Vector3.one, 0.2f);
                cardUI.GetComponent<CardUIPrefab>().SetCard(reward.Card);
            }
            else if (reward.Value != 0)
            {
                var rewardResult = Instantiate(rewardResultPrefab, rewardsLayout, false);
                rewardResult.GetComponent<RewardResultPrefab>().SetReward(reward);
                LeanTween.scale(rewardResult, Vector3.one, 0.2f);
            }

            yield return new WaitForSeconds(0.05f);
        }

        // The ScrollRect is taken two levels above rewardsLayout. Its vertical position tweens
        // from 1 to 0 over 0.5 s, scrolling from the top of the rewards to the bottom.
        var rewardsScroll = rewardsLayout.transform.parent.parent.GetComponent<ScrollRect>();
        LeanTween.value(rewardsLayout.transform.parent.parent.gameObject, (float value) => { rewardsScroll.verticalNormalizedPosition = value; }, 1, 0, 0.5f);

        #endregion

        #region Score animation
        int currentScore = 0;
        // Score layouts in priority order: a ranking list if any lines exist, then the EFC notice,
        // then the tourney timer, and otherwise a plain score.
        if (result.ResultRanking != null && result.ResultRanking.Count > 0)
        {
            scoreLabelText.gameObject.SetActive(false);
            scoreText.gameObject.SetActive(false);
            rankingLabelText.gameObject.SetActive(true);
            rankingLayout.gameObject.SetActive(true);

            // -1 means no line has been seen yet. A separator goes between lines whose ranks are
            // not consecutive, e.g. ranks 1, 2, 3, 10 put one separator before 10.
            int prevRank = -1;
            foreach (var rankingLine in result.ResultRanking)
            {
                if (prevRank != -1 && rankingLine.Rank - prevRank > 1)
                    Instantiate(resultRankingSeparatorPrefab, rankingLayout, false);
                prevRank = rankingLine.Rank;

                var rankLine = Instantiate(resultRankingLinePrefab, rankingLayout, false);
                rankLine.GetComponent<ResultRankingLinePrefab>().SetRankingLine(rankingLine, ResultBattleHandler.LastBattleRuleID);

                // Only the local player's line gets a score diff, and only when the diff is set
                // and is not "0". A diff starting with '-' keeps its own sign; any other gets a
                // "+" prefix, so "12" shows as "+12 pts".
                if (rankingLine.Player.ID == PlayerMng.Instance.Player.ID && !string.IsNullOrEmpty(result.ScoreDiff) && !result.ScoreDiff.Equals("0"))
                {
                    bool negative = !string.IsNullOrEmpty(result.ScoreDiff) && result.ScoreDiff.Length > 0 ? result.ScoreDiff[0].Equals('-') : false;

                    rankLine.GetComponent<ResultRankingLinePrefab>().SetScoreDiff((!negative ? "+" : "") + result.ScoreDiff + " " + T._("pts"));
                }
            }
        }
        else if (ResultBattleHandler.LastBattleRuleID == ModesConfig.EFC)
        {
            scoreLabelText.gameObject.SetActive(false);
            scoreText.gameObject.SetActive(true);
            rankingLabelText.gameObject.SetActive(true);
            rankingLayout.gameObject.SetActive(false);
            scoreText.text = T._("You must finish 5 fights to get your first ranking.");
        }
        else if (ResultBattleHandler.LastBattleRuleID == ModesConfig.TOURNEY)
        {
            scoreLabelText.gameObject.SetActive(false);
            scoreText.gameObject.SetActive(true);
            rankingLabelText.gameObject.SetActive(true);
            rankingLayout.gameObject.SetActive(false);
            // The timer text is written once now, then again on each OnTournamentPeriodDecreased
            // event until OnDisable removes the handler.
            RefreshTourneyTimer();

            var tp = TourneyMng.Instance;
            tp.OnTournamentPeriodDecreased += RefreshTourneyTimer;
        }
        else
        {
            scoreLabelText.gameObject.SetActive(true);
            scoreText.gameObject.SetActive(true);
            rankingLabelText.gameObject.SetActive(false);
            rankingLayout.gameObject.SetActive(false);

            // The score sound plays for every mode in this branch, survivor included, as long as
            // IsScoreEmpty is false.
            if (!IsScoreEmpty())
                SoundMng.Instance.PlaySFX("result_score", 1);

            if (ResultBattleHandler.LastBattleRuleID == ModesConfig.SURVIVOR) 
            {
                scoreText.gameObject.SetActive(false);
                // In survivor mode, icons built from the integer score replace the text score.
                ShowSurvivorScore(Convert.ToInt32(result.Score));
            }
            else 
            {
                // With no score, the text shows both lives with heart sprites, e.g. "3 hearts - 1
                // heart" style as "3<heart> - 1<heart>".
                if (IsScoreEmpty())
                {                    
                        scoreText.text = result.PlayerInBattle.Life + "<size=96><sprite name=\"heartfull\"></size> - " + result.OpponentInBattle.Life + "<size=96><sprite name=\"heartfull\"></size>";
                        scoreText.GetComponent<BounceEffect>().Bounce();
                }
                else
                {
                    // Counts up to the score in about 20 steps. Scores up to 20 step by 1 and
                    // larger ones by floor(score/20), so 150 steps by 7 through 0, 7, ..., 147, at
                    // 0.025 s each. An unparsable score leaves score at 0, so the loop does not
                    // run. The diff is appended in brackets unless it is "0" or equal to the
                    // score.
                    int score = 0;
                    int.TryParse(result.Score, out score);
                    int step = score <= 20 ? 1 : Mathf.FloorToInt(score / 20f);

                    while (currentScore < score)
                    {
                        scoreText.text = currentScore + (!result.ScoreDiff.Equals("0") && !result.ScoreDiff.Equals(result.Score) ? (" (" + result.ScoreDiff + ")") : "");

                        currentScore += step;

                        yield return new WaitForSeconds(0.025f);
                    }

                    scoreText.text = score + (!result.ScoreDiff.Equals("0") && !result.ScoreDiff.Equals(result.Score) ? (" (" + result.ScoreDiff + ")") : "");
                    // The final text uses the raw Score string rather than the parsed number, with
                    // the same diff rule, or the lives line if Score is empty. The bounce marks
                    // the end of the count.
                    scoreText.text = (!result.Score.Equals("") ? (result.Score + (!result.ScoreDiff.Equals("0") && !result.ScoreDiff.Equals(result.Score) ? (" (" + result.ScoreDiff + ")") : "")) : (result.PlayerInBattle.Life + "<size=96><sprite name=\"heartfull\"></size> - " + result.OpponentInBattle.Life + "<size=96><sprite name=\"heartfull\"></size>"));
                    scoreText.GetComponent<BounceEffect>().Bounce();
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// A score counts as empty when Score is "" or when both Score and ScoreDiff are "0". A "0"
    /// score with a non-zero diff is still shown.
    /// </summary>
    bool IsScoreEmpty()
    {
        if (result.Score.Equals(""))
            return true;
        else
        {
            if (result.Score.Equals("0") && result.ScoreDiff.Equals("0"))
                return true;
            else
                return false;
        }
    }

    #region Public

    /// <summary>
    /// With fromContinue and a positive next tutorial NPC id, goes straight into the next tutorial
    /// fight against that NPC. Otherwise it leaves the room, clears the current battle and returns
    /// home. The Player built here carries only the NPC id and an empty string.
    /// </summary>
    public void OnMenu(bool fromContinue)
    {
        if (fromContinue && result.NextTutorialNPCID > 0)
        {
            MatchmakingMng.Instance.ChallengeNpc(new Player(result.NextTutorialNPCID, ""));
        }
        else
        {
            RoomsHandler.LeaveRoom();
            BattleMng.Instance.CurrentBattle = null;
            ScenesMng.Instance.ShowHome();
        }
    }

    /// <summary>
    /// Opens the message popup addressed to the opponent; the callback confirms the send using the
    /// opponent's name.
    /// </summary>
    public void OnNewMessage()
    {
        PopupsMng.Instance.ShowNewMessage(() =>
        {
            // Show succesfully popup
            GenericPopupView.Instance.Show(T._("Message sent"), T._("Message succesfully sent to {0}", result.Opponent.Name));
        }, result.Opponent.Name);
    }

    /// <summary>
    /// Toggles following the opponent. isOpponentFriend and the follow and unfollow images change
    /// only inside the callback, so the button keeps its old look until the request answers.
    /// </summary>
    public void OnFollow()
    {
        if (isOpponentFriend)
        {
            CommunityHandler.UnfollowPlayer(result.Opponent, () =>
            {
                isOpponentFriend = false;
                followImg.gameObject.SetActive(!isOpponentFriend);
                unfollowImg.gameObject.SetActive(isOpponentFriend);
            });
        }
        else
        {
            CommunityHandler.FollowPlayer(result.Opponent, () =>
            {
                isOpponentFriend = true;
                followImg.gameObject.SetActive(!isOpponentFriend);
                unfollowImg.gameObject.SetActive(isOpponentFriend);
            });
        }
    }

    /// <summary>
    /// Clears the current battle and starts matchmaking again under the same rule as the battle
    /// just finished.
    /// </summary>
    public void OnFight()
    {
        BattleMng.Instance.CurrentBattle = null;
        MatchmakingMng.Instance.StartMatchmaking(ResultBattleHandler.LastBattleRuleID);
    }

    /// <summary>
    /// Rebuilds the mission list each time the popup opens. Old entries are cleared first so
    /// repeated opens don't stack duplicates; then one entry is added per progressed mission.
    /// </summary>
    public void OnMissionProgress()
    {
        missionProgressMotionPopup.Show();
        ClearMissionProgress();
        foreach (var mission in result.MissionsProgressed)
        {
            var missionPrefabInst = Instantiate(missionInListPrefab, missionsLayout, false);
            missionPrefabInst.GetComponent<MissionInListPrefab>().SetMission(mission, false);
        }
    }

    public void OnCloseMissionProgress()
    {
        missionProgressMotionPopup.Hide();
    }
    #endregion

    #region Private
    /// <summary>
    /// Removes every child of missionsLayout. Unity's Destroy takes effect at the end of the frame,
    /// so the old children are still present while new entries are added in the same call.
    /// </summary>
    void ClearMissionProgress()
    {
        foreach (Transform mission in missionsLayout)
        {
            Destroy(mission.gameObject);
        }
    }

    /// <summary>
    /// Punch-scales the back button with infinite yoyo loops (-1), so it keeps pulsing for as long
    /// as the tween lives.
    /// </summary>
    void HighlightBackBtn()
    {
        backBtn.transform.DOPunchScale(new Vector3(0.3f, 0.3f, 0.3f), 0.5f, 1, 1).SetLoops(-1, LoopType.Yoyo);
    }

    /// <summary>
    /// Draws one icon per 5 points, rounded up. Each icon's fill is the remaining points over 4,
    /// capped at 1, and its first child is shown only when at least 5 points remain. For 12, the
    /// first two icons are full with the child shown; the third has 2 left, so its fill is 0.5 and
    /// the child is hidden. A score of 0 or less leaves the layout empty.
    /// </summary>
    public void ShowSurvivorScore(int s) 
    {
        survivorScoreLayout.gameObject.SetActive(true);

        // Old icons are cleared first so a second call does not add to the previous ones.
        foreach (Transform sc in survivorScoreLayout) 
        {
            Destroy(sc.gameObject);
        }

        for (int i = 0; i < s; i += 5)
        {
            var survivorScoreGO = Instantiate(survivorScorePrefab, survivorScoreLayout, false);
            survivorScoreGO.GetComponent<Image>().fillAmount = ((s - i) / 4f) > 1 ? 1 : (s - i) / 4f;

            if (s - i >= 5) 
            {
                survivorScoreGO.transform.GetChild(0).gameObject.SetActive(true);
            }
            else 
            { 
                survivorScoreGO.transform.GetChild(0).gameObject.SetActive(false);
            }
        }
    }

    #endregion

    /// <summary>
    /// Runs both directly and as an event handler, so it first checks that the manager and the text
    /// still exist. While a tourney runs, it shows the time left in yellow with a bounce. Otherwise
    /// it shows the time until the next tourney in white, with no bounce.
    /// </summary>
    void RefreshTourneyTimer()
    {
        if (TourneyMng.Instance == null || scoreText == null) return;
        if (TourneyMng.Instance.IsTourneyRunning())
        {
            scoreText.color = Color.yellow;
            scoreText.text = T._("Ongoing tournament")+"\n<size=24>" + T._("Ends in") +" "+ TextUtils.GetTimerTextFromSecondsLeft(TourneyMng.Instance.GetCurrentTournamentPeriodInSecondsFromNow(), false);
            scoreText.GetComponent<BounceEffect>().Bounce();
        }
        else
        {
            scoreText.color = Color.white;
            scoreText.text = T._("Next tourney in") + "\n" + TextUtils.GetTimerTextFromSecondsLeft(TourneyMng.Instance.GetNextTournamentPeriodInSecondsFromNow(), false);
        }
    }
}
