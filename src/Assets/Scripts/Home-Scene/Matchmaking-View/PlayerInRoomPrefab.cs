/*
 * One player entry in a matchmaking room list. SetPlayer stores the player, the battle rule and
 * the animation flag, shrinks the background unless animation is skipped, and then Refresh fills
 * in the avatar, flag, texts and mode-dependent controls. The background grows back in with a
 * per-index delay, so a list of rows appears staggered. The buttons send a challenge to
 * MatchmakingMng, choosing the NPC or player path. A profile tap opens the player's own profile or
 * another player's profile; for an NPC it challenges directly instead.
 */
using DG.Tweening;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class PlayerInRoomPrefab : MonoBehaviour
{
    #region Properties
    [Header("Elements")]
    [SerializeField] private Image bgImg;
    [SerializeField] private TextMeshProUGUI playerName;
    [SerializeField] private TextMeshProUGUI playerRank;
    [SerializeField] private TextMeshProUGUI playerLevel;
    [SerializeField] private TextMeshProUGUI playerClub;
    [SerializeField] private AvatarPrefab avatarPrefab;
    [SerializeField] private Image playerFlagImg;
    [SerializeField] private GameObject challengeButton;
    public GameObject ChallengeButton { get { return challengeButton; } }

    [SerializeField] private Image efcRankImg;
    [SerializeField] private TextMeshProUGUI rankText;
    [SerializeField] private Sprite[] efcSprites;
    [SerializeField] private Image tutorialDoneImg;
    [SerializeField] private GameObject tutorialHighlightImg;

    private Player player;
    public Player Player { get { return player; } }
    private long currentBattleRule;
    private bool skipAnimation = false;
    #endregion

    #region Methods
    public void SetPlayer(Player p, int indexInList, long battleRule, bool skipAnim = false)
    {
        player = p;
        currentBattleRule = battleRule;
        skipAnimation = skipAnim;
        if (!skipAnimation)
            bgImg.transform.localScale = Vector3.zero;
        Refresh(indexInList);
    }

    public void UpdateAvailability(bool available)
    {
        // Writes the flag onto the shared Player object itself, so later refreshes of this player
        // see the new availability too.
        player.IsAvailable = available;
        bgImg.color = player.IsAvailable ? Color.white : Color.gray;
    }

    private void Refresh(int indexInList)
    {
        bgImg.color = player.IsAvailable ? Color.white : Color.gray;

        avatarPrefab.SetPlayer(player);
        // The avatar picture loads asynchronously into AvatarImg, tied to this row's gameObject.
        ImageAPI.LoadImage(this.gameObject, player.PictureURL, avatarPrefab.AvatarImg, null, true);

        if (player.IsNPC)
        {
            // NPCs get a fixed flag resource whatever their Country is.
            playerFlagImg.sprite = Resources.Load<Sprite>("Flags/WO");
        }
        else if (player.Country != null)
        {
            // The flag is looked up by upper-cased country code. If no sprite exists, the image's
            // alpha is set to 0 so no blank square shows.
            playerFlagImg.sprite = Resources.Load<Sprite>("Flags/" + player.Country.ToUpper());
            if (playerFlagImg.sprite == null)
            {
                Debug.Log("Flag not supported : " + player.Country);
                playerFlagImg.color = new Color(1,1,1,0);
            }
        }
        else
        {
            playerFlagImg.color = new Color(1,1,1, 0);
        }

        if (bgImg != null && !skipAnimation)
        {
            // The delay is 0.1 s per list index; for example, the row at index 3 starts after 0.3
            // s and scales up over 0.25 s with an overshoot.
            LeanTween.scale(bgImg.gameObject, Vector3.one, 0.25f).setEase(LeanTweenType.easeOutBack).setDelay(0.1f * indexInList);
        }
        playerName.text = player.Name;
        playerRank.text = player.Grade;
        // The threshold tests LevelNumber, but the text shows DisplayedLevel; at 1000 or more the
        // text gets the glow treatment.
        playerLevel.text = player.LevelNumber >= 1000 ? TextUtils.ApplyHauserGlow("Lvl " + player.DisplayedLevel) : "Lvl " + player.DisplayedLevel;
        // NPCs get an empty club line. A real club name goes through X_Start, and the "No club"
        // fallback goes through T_Start.
        if (player.IsNPC)
            playerClub.GetComponent<Translatable>().X_Start("").Translate();
        else if (player.Club != null)
            playerClub.GetComponent<Translatable>().X_Start(player.Club.Name).Translate();
        else
            playerClub.GetComponent<Translatable>().T_Start("No club").Translate();

        // In these five modes the row shows the player's league badge instead of a challenge
        // button. EFCleague is used directly as an index, so it must be within efcSprites.
        if (currentBattleRule.Equals(ModesConfig.EFC) || currentBattleRule.Equals(ModesConfig.SURVIVOR) || currentBattleRule.Equals(ModesConfig.TOURNEY) || currentBattleRule.Equals(ModesConfig.COLISEUM) || currentBattleRule.Equals(ModesConfig.TRAINING))
        {
            challengeButton.SetActive(false);
            efcRankImg.gameObject.SetActive(true);
            rankText.gameObject.SetActive(false);
            efcRankImg.sprite = efcSprites[player.EFCleague];
        }
        else if (player.ID == PlayerMng.Instance.Player.ID || currentBattleRule.Equals(ModesConfig.TEAM_DRAFT))
        {
            challengeButton.SetActive(false);
            efcRankImg.gameObject.SetActive(false);
            rankText.gameObject.SetActive(false);
        }
        else
        {
            challengeButton.SetActive(true);
            efcRankImg.gameObject.SetActive(false);
            rankText.gameObject.SetActive(false);
        }

        //TRAINING
        if (player.IsNPC && player.IsTutorialDone)
            tutorialDoneImg.gameObject.SetActive(true);        
    }

    public void Highlight()
    {
        // Loops -1 means the punch repeats indefinitely; nothing in this class stops it.
        transform.DOPunchScale(new Vector3(0.1f, 0.1f, 0.1f), 0.6f, 1, 1f).SetLoops(-1, LoopType.Yoyo);
    }
    #endregion

    #region Buttons
    public void OnChallenge()
    {
        SoundMng.Instance.PlaySFX("button_play");
        if (player.IsNPC)
        {
            MatchmakingMng.Instance.ChallengeNpc(player);
        }
        else
        {
            MatchmakingMng.Instance.ChallengePlayer(player);
        }
    }

    public void OnPlayerProfile()
    {
        if (player.IsNPC)
        {
            // NPCs have no profile, so tapping one starts the challenge instead.
            OnChallenge();
            return;
        }

        if (player.ID == PlayerMng.Instance.Player.ID)
            PopupsMng.Instance.ShowProfile(player);
        else
            OtherProfileView.Instance.ShowPlayerProfile(player, challengeButton.activeSelf);
    }
    #endregion
}
