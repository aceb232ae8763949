/*
 * Shows the opponent's life, shield and life bar in a rift and animates hits on them.
 * RefreshOpponentInfos syncs the display from the current rift and stores lives and shield in
 * oldLives and oldShield. HitOpponent works from those stored values, with the shield taking
 * damage before life, so a hit shows before the next refresh. While BreakShield's animation runs,
 * isAnimatingShield keeps refreshes away from the shield widgets. The position helpers turn the
 * life bar and shield text into main-camera world points for effects.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OpponentInRiftUI : MonoBehaviour
{
    #region Fields
    [SerializeField] TextMeshProUGUI opponentLifeText;
    [SerializeField] TextMeshProUGUI opponentShieldText;
    [SerializeField] Image opponentLifeBarImg;
    [SerializeField] Image opponentWhiteLifeBarImg;
    [SerializeField] Image opponentShieldImg;
    [SerializeField] Sprite shieldSprite;
    [SerializeField] Sprite shieldBrokenSprite;
    [SerializeField] GameObject koFX;

    /// <summary>
    /// These hold the last known lives and shield. RefreshOpponentInfos writes them and HitOpponent
    /// lowers them.
    /// </summary>
    int oldLives = 0;
    int oldShield = 0;
    bool isAnimatingShield = false;
    #endregion

    #region Public methods
    public void RefreshOpponentInfos()
    {
        if (RiftMng.Instance.CurrentRift.OpponentLives > 0)
        {
            opponentLifeText.text = RiftMng.Instance.CurrentRift.OpponentLives + "<size=22>/" + RiftMng.Instance.CurrentRift.OpponentMaxLives + "</size>";
        }
        else
        {
            opponentLifeText.text = "K.O";
        }

        // This is skipped while the break animation runs, because BreakShield restores these
        // widgets itself when it ends.
        if (!isAnimatingShield)
        {
            opponentShieldImg.gameObject.SetActive(RiftMng.Instance.CurrentRift.OpponentShield > 0);
            opponentShieldText.text = RiftMng.Instance.CurrentRift.OpponentShield > 0 ? RiftMng.Instance.CurrentRift.OpponentShield.ToString() : "";
        }

        opponentLifeBarImg.fillAmount = (float)RiftMng.Instance.CurrentRift.OpponentLives / (float)RiftMng.Instance.CurrentRift.OpponentMaxLives;
        // The white bar snaps to the same fill, so no trailing segment shows after a plain
        // refresh.
        opponentWhiteLifeBarImg.fillAmount = opponentLifeBarImg.fillAmount;

        oldLives = RiftMng.Instance.CurrentRift.OpponentLives;

        // Only a gain is shown here. Going from 0 to 3 pops the shield in and floats "+3", while a
        // drop shows no text.
        int shieldDelta = RiftMng.Instance.CurrentRift.OpponentShield - oldShield;
        if (shieldDelta > 0)
        {
            if (oldShield == 0)
                SpawnShield();

            RiftFXsUI.Instance.SpawnFadingTextFromUICameraPosition("+" + shieldDelta.ToString(), 
                false, RiftFXsUI.TEXT_COLOR.INCREASE, opponentShieldText.transform.position);
        }

        oldShield = RiftMng.Instance.CurrentRift.OpponentShield;
    }

    public void HitOpponent(int damages, bool ignoreShield = false)
    {
        koFX.gameObject.SetActive(true);
        // Cancelling the pending hide restarts the 2 s window when hits come in quick succession.
        LeanTween.cancel(koFX);
        LeanTween.delayedCall(koFX, 2f, () => {
            koFX.gameObject.SetActive(false);
        });

        int currentShield = oldShield;
        int currentLives = oldLives;
        if(currentShield > 0 && !ignoreShield)
        {
            SoundMng.Instance.PlaySFX("rift_hit_shield");
            // Shield 5 against 3 damage leaves a shield of 2 and returns without touching life.
            // Shield 3 against 5 breaks the shield and carries 2 into life. Equal values clear the
            // shield and leave 0 damage, so life is untouched.
            if (currentShield > damages)
            {
                currentShield -= damages;
                opponentShieldText.text = currentShield.ToString();
                RiftFXsUI.Instance.SpawnFadingTextFromUICameraPosition("-" + damages.ToString(), 
                    false, RiftFXsUI.TEXT_COLOR.HIT_LIFE, opponentShieldText.transform.position);
                oldShield = currentShield;
                return;
            }
            else
            {
                damages -= currentShield;
                RiftFXsUI.Instance.SpawnFadingTextFromUICameraPosition("-" + currentShield.ToString(), 
                    false, RiftFXsUI.TEXT_COLOR.HIT_LIFE, opponentShieldText.transform.position);
                currentShield = 0;
                oldShield = 0;
                opponentShieldText.text = "";
                opponentShieldImg.gameObject.SetActive(false);
            }
        } else
        {
            SoundMng.Instance.PlaySFX("rift_hit_lifeonly", 1f);
        }

        if(damages > 0)
        {
            currentLives -= damages;
            // Life is kept at 0 or above for the bar, while the label and the KO check read the
            // rift's own lives.
            if (currentLives < 0) currentLives = 0;
            oldLives = currentLives;
            RiftFXsUI.Instance.SpawnFadingTextFromUICameraPosition("-" + damages.ToString(), 
                false, RiftFXsUI.TEXT_COLOR.HIT_LIFE, koFX.transform.position);

            if (RiftMng.Instance.CurrentRift.OpponentLives > 0)
            {
                opponentLifeText.text = RiftMng.Instance.CurrentRift.OpponentLives + "<size=22>/" + RiftMng.Instance.CurrentRift.OpponentMaxLives + "</size>";
            }
            else
            {
                RiftScene.Instance.RiftArenaUI.GetComponent<ShakeThis>().Shake(1f, 0.5f);
                opponentLifeText.text = "K.O";
            }

            opponentLifeBarImg.fillAmount = (float)currentLives / (float)RiftMng.Instance.CurrentRift.OpponentMaxLives;

            // The white bar keeps its old fill for 0.33 s, then shrinks to the new value over 0.5
            // s, so the lost part stays visible for a moment.
            LeanTween.delayedCall(0.33f, () => {
                LeanTween.value(opponentWhiteLifeBarImg.gameObject, (value) => {
                    opponentWhiteLifeBarImg.fillAmount = value;
                }, opponentWhiteLifeBarImg.fillAmount, opponentLifeBarImg.fillAmount, 0.5f);
            });
        }
    }

    public Vector3 GetLifeBarWorldPos()
    {
        // This converts the UI-camera position to screen space, then back into the main camera's
        // world at a depth of 8 units.
        Vector3 position = RectTransformUtility.WorldToScreenPoint(CameraUI.Instance, opponentLifeBarImg.rectTransform.position);
        return Camera.main.ScreenToWorldPoint(new Vector3(position.x, position.y, 8f));
    }

    public Vector3 GetShieldTextWorldPos()
    {
        Vector3 position = RectTransformUtility.WorldToScreenPoint(CameraUI.Instance, opponentShieldText.rectTransform.position);
        return Camera.main.ScreenToWorldPoint(new Vector3(position.x, position.y, 8f));
    }
    #endregion

    #region Shield Transitions
    void SpawnShield()
    {
        LeanTween.cancel(opponentShieldImg.gameObject);
        opponentShieldImg.transform.localScale = Vector3.zero;
        LeanTween.scale(opponentShieldImg.gameObject, Vector3.one, .25f).setEase(LeanTweenType.easeOutBack);
    }

    /// <summary>
    /// Grows the shield to five times its size and fades it over 1 s, swapping to the broken sprite
    /// at 0.5 s. At 1.1 s it restores scale, colour and sprite and resyncs the shield from the
    /// rift.
    /// </summary>
    void BreakShield()
    {
        isAnimatingShield = true;
        LeanTween.scale(opponentShieldImg.gameObject, Vector3.one * 5, 1f);
        LeanTween.alpha(opponentShieldImg.rectTransform, 0, 1f);
        LeanTween.delayedCall(0.5f, () => {
            opponentShieldImg.sprite = shieldBrokenSprite;
        });
        LeanTween.delayedCall(1.1f, () => {
            opponentShieldImg.transform.localScale = Vector3.one;
            opponentShieldImg.color = Color.white;
            opponentShieldImg.sprite = shieldSprite;

            opponentShieldImg.gameObject.SetActive(RiftMng.Instance.CurrentRift.OpponentShield > 0);
            opponentShieldText.text = RiftMng.Instance.CurrentRift.OpponentShield > 0 ? RiftMng.Instance.CurrentRift.OpponentShield.ToString() : "";
            isAnimatingShield = false;
        });
    }
    #endregion
}
