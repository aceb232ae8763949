/*
 * Announces a new missions or EFC season with its end date, fading in over a dimmed background and
 * fading out on close. Show picks the text and buttons for the season type; for EFC it may reload
 * the player first so the vote button reflects current vote availability. OnPointerClick routes
 * clicks on links inside the text.
 */
using System;
using System.Collections;
using System.Globalization;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class NewSeasonPopupView : View, IPointerClickHandler
{
    [Header("Animations")]
    [SerializeField]
    private Image backgroundImg;
    [SerializeField]
    private CanvasGroup canvasGroup;
    [SerializeField]
    private RectTransform discordBtn;
    [SerializeField]
    private GameObject efcVoteBtn;
    [SerializeField]
    private RectTransform okBtn;

    [Header("Content")]
    [SerializeField]
    private TextMeshProUGUI text;

    public void Show(bool missions)
    {
        // The end time is Unix seconds from client parameters; it is shown as a short local date
        // in the current culture and inserted at the {0} placeholder of the chosen text.
        DateTime dateOffset = DateTimeOffset.FromUnixTimeSeconds(missions ? GameMng.Instance.ClientParameters.MissionSeasonEndTime : GameMng.Instance.ClientParameters.EfcSeasonEndTime).DateTime;
        text.text = T._(missions ? GetMissionText() : GetEFCText(), dateOffset.ToLocalTime().ToString("d", CultureInfo.CurrentCulture));

        // The community button appears only for the missions season.
        discordBtn.gameObject.SetActive(missions);

        if (missions == false)
        {
            // Player data older than 600 seconds is reloaded before the vote button is set;
            // fresher data is used directly.
            if (PlayerMng.Instance.LastPlayerFullRefreshTimestamp < AcuteUtils.Timestamp - 600)
            {
                PlayerMng.Instance.LoadPlayer(gameObject, () => { efcVoteBtn.SetActive(PlayerMng.Instance.HasEFCVotes); }, true);
            }
            else
            {
                efcVoteBtn.SetActive(PlayerMng.Instance.HasEFCVotes);
            }
        }
        else
        {
            efcVoteBtn.SetActive(false);
        }

        // The OK button is centred when it is the only button for an EFC season; otherwise it is
        // shifted right to x 450.
        if (missions == false && (efcVoteBtn.activeSelf == false))
        {
            okBtn.anchoredPosition = new Vector2(0.0f, okBtn.anchoredPosition.y);
        }
        else
        {
            okBtn.anchoredPosition = new Vector2(450.0f, okBtn.anchoredPosition.y);
        }

        gameObject.SetActive(true);
    }

    protected override IEnumerator PlayOnEnableAnimations()
    {
        // Both start transparent so that each enable plays the fade from the beginning.
        canvasGroup.alpha = 0.0f;
        backgroundImg.color = new Color(backgroundImg.color.r, backgroundImg.color.g, backgroundImg.color.b, 0.0f);

        Tween alphaTween = canvasGroup.DOFade(1.0f, animationSpeed);
        Tween fadeTween = backgroundImg.DOFade(0.6f, animationSpeed);

        Sequence sequence = DOTween.Sequence();
        // Join runs the content fade alongside the background fade, so both last animationSpeed;
        // the background stops at 0.6 alpha so it stays dimmed.
        sequence.Append(fadeTween).Join(alphaTween);
        sequence.Play();

        return base.PlayOnEnableAnimations();
    }

    public void OnDiscord()
    {
        LinkURL.OpenURL("https://discord.com/invite/EXAMPLE_INVITE", true);
    }

    public void OnEFCVote()
    {
        LinkURL.OpenURL("https://www.game-portal.example/game/gamemodes/elo_vote.php" + LinkURL.GetWebLoginParams(), false);
    }

    public void OnEFCDetails()
    {
        LinkURL.OpenURL("https://www.game-portal.example/game/gamemodes/" + LinkURL.GetWebLoginParams() + "&gamemode=efc", false);
    }

    public void OnClose()
    {
        Tween alphaTween = canvasGroup.DOFade(0.0f, animationSpeed);
        Tween fadeTween = backgroundImg.DOFade(0.0f, animationSpeed);

        Sequence sequence = DOTween.Sequence();
        sequence.Append(fadeTween).Join(alphaTween);
        sequence.Play();
        // Deactivation waits until the fade-out has finished.
        sequence.OnComplete(() =>
        {
            gameObject.SetActive(false);
        });
    }
    
    private string GetMissionText()
    {
        return  T._("A new season of MISSIONS has started!") + "\n" +
                        T._("Join the community and try to complete as many missions as possible to win phenomenal rewards!") + "\n\n" +
                        T._("The season ends on  {0}.") + "\n" +
                        T._("If you need information or details, join our Discord (or find all the content on the official website)!");
    }
    
    private string GetEFCText()
    {
        // OnPointerClick handles the link id moreEFCInfos.
        return  T._("A new season of EFC has started!") + "\n\n" +
                        T._("The season ends on  {0}.") + "\n" +
                        T._("For more details, check out this page !") + "  <link=\"moreEFCInfos\"><color=#FEAD01>" + T._("Infos") + "</color></link>";
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // A null camera suits a screen-space overlay canvas; -1 means no link is under the
        // pointer.
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(text, eventData.position, null);
        if (linkIndex != -1)
        {
            TMP_LinkInfo linkInfo = text.textInfo.linkInfo[linkIndex];
            // The EFC info link opens the details page; any other link id is opened as a URL.
            if (linkInfo.GetLinkID() == "moreEFCInfos")
            {
                OnEFCDetails();
            }
            else
            {
                Application.OpenURL(linkInfo.GetLinkID());
            }
        }
    }
}
