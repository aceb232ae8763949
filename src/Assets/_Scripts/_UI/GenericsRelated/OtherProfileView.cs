/*
 * Shows another player's profile in a panel that slides in and out, filling its labels, images and
 * hall-of-fame figures from a Player. ShowPlayerProfile stores the player and the challenge flag,
 * starts the entry tweens and asks PlayerMng to load the profile, then runs Refresh once that load
 * calls back. The button handlers (copy ID, message, follow, challenge) all act on that stored
 * player, so they only make sense after ShowPlayerProfile. OnBack plays the exit tweens and
 * deactivates the object once they end, and it is guarded so that repeated presses start only one
 * exit.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using WebSocketSharp;

public class OtherProfileView : MonoBehaviour
{
    /// <summary>
    /// Assigned in the constructor, so other code reaches the most recently constructed view
    /// through this field.
    /// </summary>
    public static OtherProfileView Instance;

    [Header("Top Infos")]
    [SerializeField] TextMeshProUGUI playerName;
    [SerializeField] TextMeshProUGUI playerRank;
    [SerializeField] TextMeshProUGUI playerClub;
    [SerializeField] TextMeshProUGUI playerLevel;
    [SerializeField] AvatarPrefab avatarPrefab;
    [SerializeField] Image playerStatusImg;
    [SerializeField] Image playerCertificationImg;

    [Header("Middle infos")]
    [SerializeField] TextMeshProUGUI followText;
    [SerializeField] Button challengeBtn;
    [SerializeField] TextMeshProUGUI challengeBtnText;
    [SerializeField] TextMeshProUGUI biographyText;
    [SerializeField] TextMeshProUGUI idText;

    [Header("Hall Of Fame")]
    [SerializeField] TextMeshProUGUI collectionScore;
    [SerializeField] TextMeshProUGUI collectionRank;
    [SerializeField] TextMeshProUGUI battlePointsScore;
    [SerializeField] TextMeshProUGUI battlePointsRank;
    [SerializeField] TextMeshProUGUI efcScore;
    [SerializeField] TextMeshProUGUI efcRank;
    [SerializeField] TextMeshProUGUI survivorScore;
    [SerializeField] TextMeshProUGUI survivorRank;

    [Header("Groups")]
    [SerializeField] GameObject leftGroup;
    [SerializeField] GameObject informationsGroup;

    [Header("Sprites")]
    [SerializeField] Sprite followBtnSprite;
    [SerializeField] Sprite unfollowBtnSprite;

    /// <summary>
    /// Set by ShowPlayerProfile and read by Refresh to enable or grey out the challenge button.
    /// </summary>
    bool canChallenge;
    Player player;

    /// <summary>
    /// True while the exit animation runs, so a second OnBack during that time does nothing.
    /// </summary>
    bool isBacking;

    public OtherProfileView()
    {
        Instance = this;
    }

    public void ShowPlayerProfile(Player p, bool challenge = false)
    {
        gameObject.SetActive(true);
        // Placing leftGroup at anchored X -325 and informationsGroup at local X 3000 before
        // tweening makes each opening start off-screen, even if a previous close left them
        // elsewhere.
        leftGroup.GetComponent<RectTransform>().anchoredPosition = new Vector2(-325, 0);
        TweenUtils.MoveAnchoredX(leftGroup.GetComponent<RectTransform>(), 325, 0.33f);

        informationsGroup.transform.localPosition = new Vector3(3000, 0, 0);
        LeanTween.moveLocalX(informationsGroup, 0, 0.33f).setEase(LeanTweenType.easeOutQuad);

        player = p;
        canChallenge = challenge;
        // Refresh runs only inside this callback, so the labels keep their previous contents until
        // the profile has loaded.
        PlayerMng.Instance.LoadProfile(gameObject, player, () =>
        {
            Refresh();
        });
    }

    public void OnBack()
    {
        if (isBacking)
        {
            return;
        }

        isBacking = true;

        TweenUtils.MoveAnchoredX(leftGroup.GetComponent<RectTransform>(), -325, 0.15f);
        LeanTween.moveLocalX(informationsGroup, 1000, 0.15f);

        // The 0.15 s delay matches the exit tweens, so the object is hidden and the guard cleared
        // only after the panel has slid away.
        LeanTween.delayedCall(0.15f, () => 
        {
            isBacking = false;
            gameObject.SetActive(false);
        });
    }

    void Refresh()
    {
        // This case arises when ShowPlayerProfile was given a null player: an error popup is shown
        // and the panel closes instead of filling in the fields.
        if (player == null)
        {
            GenericPopupView.Instance.Show(T._("Error"), T._("An unexpected error occured in the profile view, please try again."));
            OnBack();
            return;
        }

        avatarPrefab.SetPlayer(player);
        ImageAPI.LoadImage(gameObject, player.PictureURL, avatarPrefab.AvatarImg);

        playerName.text = player.Name;
        playerRank.text = player.Grade;

        // Certification level 2 shows only the certification badge, while level 3 or more also
        // shows the status image, loaded from "Certifications/3" for level 3.
        playerStatusImg.gameObject.SetActive(player.CertificationLevel >= 3);
        if (player.CertificationLevel >= 3)
        {
            playerStatusImg.sprite = Resources.Load<Sprite>("Certifications/" + player.CertificationLevel.ToString());
        }
        playerCertificationImg.gameObject.SetActive(player.CertificationLevel >= 2);

        if (player.Club != null)
        {
            playerClub.GetComponent<Translatable>().X_Start(player.Club.Name).Translate();
        }
        else
        {
            playerClub.GetComponent<Translatable>().T_Start("No club").Translate();
        }

        // The glow formatting is applied from level number 1000 upward, and lower levels show
        // DisplayedLevel unchanged.
        playerLevel.text = player.LevelNumber >= 1000 ? TextUtils.ApplyHauserGlow(player.DisplayedLevel) : player.DisplayedLevel;

        biographyText.text = player.Bio.IsNullOrEmpty() ? T._("No biography") : player.Bio;

        followText.text = player.Followed ? T._("Unfollow") : T._("Follow");
        followText.transform.parent.GetComponent<Image>().sprite = player.Followed ? unfollowBtnSprite : followBtnSprite;

        challengeBtn.interactable = canChallenge;
        challengeBtnText.color = canChallenge ? Color.white : Color.gray;

        idText.text = "ID #" + player.ID;

        // Each hall-of-fame entry is optional, and a missing one shows "-" with the rank suffix
        // for 0. Otherwise the score and the rank are formatted, with a small size-24 unit or
        // suffix after each.
        if (player.HallOfFame.CollectionHOF != null)
        {
            collectionScore.text = TextUtils.GetCleanNumber(player.HallOfFame.CollectionHOF.Score) + " <size=24>" + T._("pts") + "</size>";
            collectionRank.text = TextUtils.GetCleanNumber(player.HallOfFame.CollectionHOF.Rank) + " <size=24>" + TextUtils.GetRankText(player.HallOfFame.CollectionHOF.Rank) + "</size>";
        }
        else
        {
            collectionScore.text = "- <size=24>" + T._("pts") + "</size>";
            collectionRank.text = "- <size=24>" + TextUtils.GetRankText(0) + "</size>";
        }

        if (player.HallOfFame.BattlePointsHOF != null)
        {
            battlePointsScore.text = TextUtils.GetCleanNumber(player.HallOfFame.BattlePointsHOF.Score) + " <size=24>" + T._("pts") + "</size>";
            battlePointsRank.text = TextUtils.GetCleanNumber(player.HallOfFame.BattlePointsHOF.Rank) + " <size=24>" + TextUtils.GetRankText(player.HallOfFame.BattlePointsHOF.Rank) + "</size>";
        }
        else
        {
            battlePointsScore.text = "- <size=24>" + T._("pts") + "</size>";
            battlePointsRank.text = "- <size=24>" + TextUtils.GetRankText(0) + "</size>";
        }

        if (player.HallOfFame.EFCHOF != null)
        {
            efcScore.text = TextUtils.GetCleanNumber(player.HallOfFame.EFCHOF.Score) + " <size=24>" + T._("pts") + "</size>";
            efcRank.text = TextUtils.GetCleanNumber(player.HallOfFame.EFCHOF.Rank) + " <size=24>" + TextUtils.GetRankText(player.HallOfFame.EFCHOF.Rank) + "</size>";
        }
        else
        {
            efcScore.text = "- <size=24>" + T._("pts") + "</size>";
            efcRank.text = "- <size=24>" + TextUtils.GetRankText(0) + "</size>";
        }

        if (player.HallOfFame.SurvivorHOF != null)
        {
            // Survivor scores are labelled as victories rather than points.
            survivorScore.text = TextUtils.GetCleanNumber(player.HallOfFame.SurvivorHOF.Score) + " <size=24>" + T._("victories") + "</size>";
            survivorRank.text = TextUtils.GetCleanNumber(player.HallOfFame.SurvivorHOF.Rank) + " <size=24>" + TextUtils.GetRankText(player.HallOfFame.SurvivorHOF.Rank) + "</size>";
        }
        else
        {
            survivorScore.text = "- <size=24>" + T._("victories") + "</size>";
            survivorRank.text = "- <size=24>" + TextUtils.GetRankText(0) + "</size>";
        }
    }

    public void OnIDBtn()
    {
        // The label switches to "Copied" and after 2 s is restored to "ID #" plus the ID. Pressing
        // again within that time only starts another restore.
        GUIUtility.systemCopyBuffer = player.ID.ToString();
        idText.text = T._("Copied");
        LeanTween.delayedCall(2, () => { idText.text = "ID #" + player.ID; });
    }

    public void OnSendMP()
    {
        // Only the player's name is passed, with null as the first argument.
        PopupsMng.Instance.ShowNewMessage(null, player.Name);
    }

    public void OnFollowUnfollow()
    {
        // The flag, label and sprite change only inside the callback handed to CommunityHandler,
        // not when the request is made.
        if (player.Followed)
        {
            CommunityHandler.UnfollowPlayer(player, () =>
            {
                player.Followed = false;
                followText.text = T._("Follow");
                followText.transform.parent.GetComponent<Image>().sprite = followBtnSprite;
            });
        }
        else
        {
            CommunityHandler.FollowPlayer(player, () =>
            {
                player.Followed = true;
                followText.text = T._("Unfollow");
                followText.transform.parent.GetComponent<Image>().sprite = unfollowBtnSprite;
            });
        }
    }

    public void OnChallenge()
    {
        SoundMng.Instance.PlaySFX("button_play");

        MatchmakingMng.Instance.ChallengePlayer(player);
        // The view closes right after the challenge request is handed to MatchmakingMng.
        OnBack();
    }
}
