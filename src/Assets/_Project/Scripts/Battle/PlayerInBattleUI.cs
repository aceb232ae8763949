/*
 * Drives one side of the battle HUD, either the player or the opponent as chosen by IsPlayer:
 * avatar, name, club, life and pillz counters, health bars, turn banner and status effects.
 * Refresh reads everything from BattleMng's current battle, so IsPlayer must be set first or the
 * other side is shown. After that, AddLife, RemoveLife and the pillz methods change only local
 * displayed counters, so the HUD can differ from the battle data until the next Refresh. Life
 * changes, AddPillz and RemovePillz end in RefreshBars, which sets the health fills at once and
 * then lets a trailing bar catch up after a delay.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class PlayerInBattleUI : MonoBehaviour
{
    // Elements
    [SerializeField] private GameObject barsGroup = default;
    [Header("UI")]
    [SerializeField] private TextMeshProUGUI nameText = default;
    [SerializeField] private TextMeshProUGUI clubText = default;
    [SerializeField] private TextMeshProUGUI lifeText = default;
    [SerializeField] private Image pillzImg = default;
    [SerializeField] private Sprite normalPillzSprite = default;
    [SerializeField] private Sprite consumePillzSprite = default;
    [SerializeField] private Sprite dopePillzSprite = default;
    [SerializeField] private TextMeshProUGUI pillzText = default;
    [SerializeField] private AvatarPrefab playerAvatarPrefab = default;
    [SerializeField] private Image playerLifeBarImg = default;
    [SerializeField] private GameObject playerTurnIndicator = default;
    [SerializeField] private GameObject playerTurnShine = default;
    [SerializeField] private Image healthBarImg = default;
    [SerializeField] private Image bonusHealthBarImg = default;
    [SerializeField] private Image healthBarTrailImg = default;
    [SerializeField] private Image certificationImg = default;
    [SerializeField] private GameObject pillzGroup = default;
    [Header("Effects")]
    [SerializeField] private GameObject lifeBarXantiaxEffect = default;
    [SerializeField] private Material poisonOnHealthMat = default;
    [SerializeField] private Material healOnHealthMat = default;
    [Header("Emotes")]
    [SerializeField] private EmotesUI emotesUI = default;
    [Header("Materials")]
    [SerializeField] private Material grayMat = default;

    public TextMeshProUGUI LifeText => lifeText;
    public TextMeshProUGUI PillzText => pillzText;
    public GameObject LifeBarXantiaxEffect => lifeBarXantiaxEffect;
    public EmotesUI EmotesUI => emotesUI;

    // Vars
    private int displayedLife = 0;
    /// <summary>
    /// Seeded by Refresh and then changed only by the pillz methods here; displayedLife follows the
    /// same pattern with the life methods.
    /// </summary>
    private int displayedPillz = 0;
    /// <summary>
    /// False until the first RefreshBars call, which snaps the trail bar into place instead of
    /// animating it.
    /// </summary>
    private bool whiteBarInit = false;
    private bool isPlayer = false;
    /// <summary>
    /// Keeps repeated calls with the same value from restarting the banner slide.
    /// </summary>
    private bool isShowingTurnIndicator = false;

    public int DisplayedLife => displayedLife;
    public bool IsPlayer { set => isPlayer = value; get => isPlayer; }

    public void Refresh()
    {
        // With no current battle nothing is touched and the previous values stay on screen.
        if (BattleMng.Instance.CurrentBattle == null)
        {
            return;
        }

        // Avatar
        playerAvatarPrefab.SetPlayer(isPlayer ? BattleMng.Instance.CurrentBattle.Player : BattleMng.Instance.CurrentBattle.Opponent);
        // The cast gives the conditional a common delegate type. Tapping one's own avatar opens
        // the emote layout, and tapping the opponent's mutes them.
        playerAvatarPrefab.SetOnClick(isPlayer ? (Action)emotesUI.OnEmotesLayout : emotesUI.OnMute);

        ImageAPI.LoadImage(this.gameObject, isPlayer ? BattleMng.Instance.CurrentBattle.Player.PictureURL : BattleMng.Instance.CurrentBattle.Opponent.PictureURL, playerAvatarPrefab.AvatarImg);

        // Name
        nameText.text = isPlayer ? BattleMng.Instance.CurrentBattle.Player.Name : BattleMng.Instance.CurrentBattle.Opponent.Name;

        // Club
        clubText.text = isPlayer ? (BattleMng.Instance.CurrentBattle.Player.Club == null ? T._("No club") : BattleMng.Instance.CurrentBattle.Player.Club.Name) : (BattleMng.Instance.CurrentBattle.Opponent.Club == null ? T._("No club") : BattleMng.Instance.CurrentBattle.Opponent.Club.Name);

        // Life
        lifeText.text = isPlayer ? BattleMng.Instance.CurrentBattle.Player.Life.ToString() : BattleMng.Instance.CurrentBattle.Opponent.Life.ToString();
        displayedLife = isPlayer ? BattleMng.Instance.CurrentBattle.Player.Life : BattleMng.Instance.CurrentBattle.Opponent.Life;

        pillzText.text = isPlayer ? BattleMng.Instance.CurrentBattle.Player.Pillz.ToString() : BattleMng.Instance.CurrentBattle.Opponent.Pillz.ToString();
        displayedPillz = isPlayer ? BattleMng.Instance.CurrentBattle.Player.Pillz : BattleMng.Instance.CurrentBattle.Opponent.Pillz;

        // The gray material marks an empty stock; null puts the image back on its default
        // material.
        pillzImg.material = displayedPillz <= 0 ? grayMat : null;

        // Certification
        certificationImg.sprite = Resources.Load<Sprite>("Certifications/" + (isPlayer ? BattleMng.Instance.CurrentBattle.Player.CertificationLevel : BattleMng.Instance.CurrentBattle.Opponent.CertificationLevel));

        // Pillz
        pillzGroup.gameObject.SetActive(!BattleMng.Instance.IsFirstTutorial());

        // On the first call after enabling, this snaps the trail bar; later calls animate it.
        RefreshBars();
    }

    /// <summary>
    /// Places the panel 500 units off its resting Y (down for the player, up for the opponent) and
    /// lifts the bars group by 500. The panel slides after 0.25s or 0.5s, and the bars drop after a
    /// further 1.35s or 1.1s. Both sides therefore start dropping their bars at the same moment,
    /// 1.6s after the call.
    /// </summary>
    public void AnimateEntry()
    {
        var thisRect = GetComponent<RectTransform>();
        thisRect.anchoredPosition = new Vector2(isPlayer ? -50f : 50f, isPlayer ? -500 : 500);
        barsGroup.transform.localPosition = new Vector2(0f, 500);

        LeanTween.delayedCall(isPlayer ? 0.25f : 0.5f, () => 
        {
            TweenUtils.MoveAnchoredY(thisRect, isPlayer ? 50f : -50f, .25f);

            LeanTween.delayedCall(isPlayer ? 1.35f : 1.1f, () =>
            {
                LeanTween.moveLocalY(barsGroup, 0, .25f);
            });
        });
    }

    /// <summary>
    /// There is no cap at BaseLife; life above base shows on the bonus bar.
    /// </summary>
    public void AddLife(int l = 1)
    {
        lifeText.GetComponent<BounceEffect>().Bounce();

        displayedLife += l;
        lifeText.text = displayedLife.ToString();

        RefreshBars();
    }

    public void RemoveLife(int l = 1)
    {
        lifeText.GetComponent<BounceEffect>().Bounce();

        // The bounce above still plays when life is already 0, but the value and bars are left
        // unchanged.
        if (displayedLife <= 0) { return; }

        displayedLife -= l;
        // Clamps overshoot, for example life 3 with l = 5 shows 0 rather than -2.
        if (displayedLife < 0) { displayedLife = 0; }
        lifeText.text = displayedLife.ToString();

        RefreshBars();
    }

    /// <summary>
    /// Flashes the avatar red for 0.1s, then tweens it back to white over another 0.1s.
    /// </summary>
    public void HitAvatar()
    {
        LeanTween.color(playerAvatarPrefab.AvatarImg.rectTransform, Color.red, .1f).setOnComplete(() =>
        {
            LeanTween.color(playerAvatarPrefab.AvatarImg.rectTransform, Color.white, .1f);
        });
    }

    public void ShowPlayerTurnIndicator(bool s)
    {
        if (s && !isShowingTurnIndicator)
        {
            isShowingTurnIndicator = true;

            // Resets the banner to x = 600 before each slide-in, so it always enters from the same
            // spot. It slides to 930 in the first tutorial and to 1080 otherwise.
            playerTurnIndicator.transform.localPosition = new Vector3(600, playerTurnIndicator.transform.localPosition.y, playerTurnIndicator.transform.localPosition.z);
            LeanTween.moveLocalX(playerTurnIndicator, BattleMng.Instance.IsFirstTutorial() ? 930f : 1080f, .25f).setEase(LeanTweenType.easeOutBack);
            SoundMng.Instance.PlaySFX("turn_unfold");
            playerTurnIndicator.SetActive(true);

            if (isPlayer)
            {
                // On the player side, "Your turn" is shown only when the battle's player is the
                // logged-in one; otherwise the turn belongs to a teammate.
                if (BattleMng.Instance.CurrentBattle.Player.ID == PlayerMng.Instance.Player.ID)
                {
                    playerTurnIndicator.GetComponentInChildren<Translatable>().T_Start("Your turn").Translate();
                }
                else
                {
                    playerTurnIndicator.GetComponentInChildren<Translatable>().T_Start("Teammate's turn").Translate();
                }
            }
            else
            {
                playerTurnIndicator.GetComponentInChildren<Translatable>().T_Start("Opponent's turn").Translate();
            }

            playerTurnShine.SetActive(true);
        }
        else if (!s && isShowingTurnIndicator)
        {
            isShowingTurnIndicator = false;

            // The banner is deactivated only when the slide-out completes, so it stays visible
            // while it moves.
            LeanTween.moveLocalX(playerTurnIndicator, 600, .25f).setEase(LeanTweenType.easeInBack).setOnComplete(() => playerTurnIndicator.SetActive(false));
            playerTurnShine.SetActive(false);
        }
    }

    /// <summary>
    /// Converts the life bar's UI position to a screen point through the UI camera. It then
    /// converts that point back into main-camera world space at depth 8, giving a world point that
    /// lines up with the bar on screen.
    /// </summary>
    public Vector3 GetLifeBarWorldPos()
    {
        Vector3 pos = RectTransformUtility.WorldToScreenPoint(CameraUI.Instance, playerLifeBarImg.rectTransform.position);
        return Camera.main.ScreenToWorldPoint(new Vector3(pos.x, pos.y, 8));
    }

    /// <summary>
    /// Id of the running trail tween, or -1 when none is active.
    /// </summary>
    int hitBarTweenID = -1;

    private void RefreshBars()
    {
        // The fill is displayedLife over BaseLife, and Image clamps fillAmount to 0..1. With 15/10
        // the main bar is full and the bonus bar is 0.5. With 7/10 the main bar is 0.7 and the
        // bonus value of -0.3 clamps to 0.
        healthBarImg.fillAmount = (float)displayedLife / (float)(isPlayer ? BattleMng.Instance.CurrentBattle.Player.BaseLife : BattleMng.Instance.CurrentBattle.Opponent.BaseLife);
        bonusHealthBarImg.fillAmount = ((float)displayedLife / (float)(isPlayer ? BattleMng.Instance.CurrentBattle.Player.BaseLife : BattleMng.Instance.CurrentBattle.Opponent.BaseLife)) - 1f;

        if (!whiteBarInit)
        {
            // The trail copies playerLifeBarImg's fill directly, with no tween.
            healthBarTrailImg.fillAmount = playerLifeBarImg.fillAmount;
            whiteBarInit = true;
            return;
        }

        // After 0.33s, any trail tween still running is cancelled. A new one then moves from
        // wherever the trail currently sits toward playerLifeBarImg's fill over 0.5s, so rapid
        // hits restart the catch-up instead of stacking tweens.
        LeanTween.delayedCall(0.33f, () =>
        {
            if (hitBarTweenID != -1)
            {
                LeanTween.cancel(hitBarTweenID);
                hitBarTweenID = -1;
            }

            hitBarTweenID = LeanTween.value(healthBarTrailImg.gameObject, (float value) =>
            {
                healthBarTrailImg.fillAmount = value;
            }, healthBarTrailImg.fillAmount, playerLifeBarImg.fillAmount, 0.5f).setOnComplete(() =>
            {
                hitBarTweenID = -1;
            }).uniqueId;
        });
    }

    /// <summary>
    /// Ignored during the first tutorial, where the pillz group is hidden. The bounce direction
    /// follows the change; an equal value gives no bounce but still rewrites the text.
    /// </summary>
    public void SetPillz(int pillz)
    {
        if (BattleMng.Instance.IsFirstTutorial()) { return; }
        if (displayedPillz < pillz)
        {
            pillzText.GetComponent<BounceEffect>().BouncePlus();
        }
        else if (displayedPillz > pillz)
        {
            pillzText.GetComponent<BounceEffect>().BounceMinus();
        }

        displayedPillz = pillz;
        pillzText.text = displayedPillz.ToString();

        pillzImg.material = displayedPillz <= 0 ? grayMat : null;
    }

    /// <summary>
    /// Unlike SetPillz, this always bounces and also calls RefreshBars, even though the bars depend
    /// only on life.
    /// </summary>
    public void AddPillz(int p = 1)
    {
        if (BattleMng.Instance.IsFirstTutorial()) { return; }
        pillzText.GetComponent<BounceEffect>().BouncePlus();

        displayedPillz += p;
        pillzText.text = displayedPillz.ToString();

        pillzImg.material = displayedPillz <= 0 ? grayMat : null;

        RefreshBars();
    }

    public void RemovePillz(int p = 1)
    {
        if (BattleMng.Instance.IsFirstTutorial()) { return; }
        pillzText.GetComponent<BounceEffect>().BounceMinus();

        // As with RemoveLife, the bounce plays before this check, so an empty stock still bounces;
        // the clamp below keeps the count at 0 or above.
        if (displayedPillz <= 0) { return; }

        displayedPillz -= p;
        if (displayedPillz < 0) { displayedPillz = 0; }
        pillzText.text = displayedPillz.ToString();

        pillzImg.material = displayedPillz <= 0 ? grayMat : null;

        RefreshBars();
    }

    /// <summary>
    /// Poison and heal share the same material slots, so either Hide method clears whichever effect
    /// is showing.
    /// </summary>
    public void ShowPoisonFX()
    {
        healthBarImg.material = poisonOnHealthMat;
        bonusHealthBarImg.material = poisonOnHealthMat;
    }

    public void HidePoisonFX()
    {
        healthBarImg.material = null;
        bonusHealthBarImg.material = null;
    }

    public void ShowHealFX()
    {
        healthBarImg.material = healOnHealthMat;
        bonusHealthBarImg.material = healOnHealthMat;
    }

    public void HideHealFX()
    {
        healthBarImg.material = null;
        bonusHealthBarImg.material = null;
    }

    /// <summary>
    /// Consume and dope swap the same sprite, and both Hide methods restore the normal one.
    /// </summary>
    public void ShowConsumeFX()
    {
        pillzImg.sprite = consumePillzSprite;
    }

    public void HideConsumeFX()
    {
        pillzImg.sprite = normalPillzSprite;
    }

    public void ShowDopeFX()
    {
        pillzImg.sprite = dopePillzSprite;
    }

    public void HideDopeFX()
    {
        pillzImg.sprite = normalPillzSprite;
    }
}
