/*
 * Fills a panel that opens sideways with a battle card's biography, ability text, bonus text and
 * clan, and folds it shut again on Hide. Show stores the card so OnPlayCard can play it with zero
 * pillz and close the zoom view. Unfold and Fold share one tween id, so each new animation cancels
 * the one still running.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class InfoBoxUI : MonoBehaviour
{
    [Header("Informations")]
    [SerializeField] TextMeshProUGUI bioText;
    [SerializeField] TextMeshProUGUI abilityText;
    [SerializeField] TextMeshProUGUI bonusText;
    [SerializeField] TextMeshProUGUI clanNameText;
    [SerializeField] Image clanImg;

    private CardInBattle card;
    
    public void Show(CardInBattle c)
    {
        card = c;
        
        gameObject.SetActive(true);
        
        Unfold();
        
        bioText.text = card.Biography;
        // Scrolls each text view back to its top, since a normalized vertical position of 1 is the
        // top of a ScrollRect.
        bioText.GetComponentInParent<ScrollRect>().verticalNormalizedPosition = 1;
        abilityText.text = card.Ability.LongDescriptionInBattle;
        abilityText.GetComponentInParent<ScrollRect>().verticalNormalizedPosition = 1;
        bonusText.text = card.Bonus.LongDescriptionInBattle;
        bonusText.GetComponentInParent<ScrollRect>().verticalNormalizedPosition = 1;
        // In the first tutorial the clan name and image are hidden rather than filled.
        if (BattleMng.Instance.IsFirstTutorial())
        {
            clanNameText.gameObject.SetActive(false);
            clanImg.gameObject.SetActive(false);
        }
        else
        {
            clanNameText.text = card.Clan.Name;
            clanImg.sprite = ClansMng.Instance.GetClanSprite(card.Clan, false);
        }
    }
    
    public void Hide()
    {
        Fold();
    }
    
    /// <summary>
    /// Id of the running scale tween, or -1 when none; the tween's completion callback sets it back
    /// to -1.
    /// </summary>
    private int unfoldTweenID = -1;
    
    private void Unfold()
    {
        if (unfoldTweenID != -1)
        {
            LeanTween.cancel(unfoldTweenID);
            unfoldTweenID = -1;
        }

        // Width is collapsed to zero first, so the unfold always grows from nothing even if a fold
        // was halfway done.
        transform.localScale = new Vector3(0, 1, 1);
        unfoldTweenID = LeanTween.scaleX(gameObject, 1, 0.25f)
            .setEase(LeanTweenType.easeOutBack)
            .setOnComplete(() =>
            {
                unfoldTweenID = -1;
            }).uniqueId;
    }

    private void Fold()
    {
        if (unfoldTweenID != -1)
        {
            LeanTween.cancel(unfoldTweenID);
            unfoldTweenID = -1;
        }

        unfoldTweenID = LeanTween.scaleX(gameObject, 0, 0.1f)
            .setEase(LeanTweenType.easeOutQuad)
            .setOnComplete(() =>
            {
                // The panel is deactivated only when the fold finishes; an Unfold started before
                // then cancels the fold and keeps the panel active.
                gameObject.SetActive(false);
                unfoldTweenID = -1;
            }).uniqueId;
    }

    public void OnPlayCard()
    {
        SoundMng.Instance.PlaySFX("button_play", 1);
        BattleMng.Instance.PlayCard(card, 0, false);
        BattleScene.Instance.CardInBattleZoomedUI.CloseZoom(true);
    }
}
