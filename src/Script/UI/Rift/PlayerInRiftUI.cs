/*
 * Drives the player's rift panel: name, certification icon, life text, the main and white life
 * bars, and the shield counter. RefreshPlayerInfos reads the current values from RiftMng and
 * caches them in oldLives and oldShield. HitPlayer plays damage against those cached values, so
 * the display changes right away and the next refresh resyncs it. The shield icon pops in when the
 * shield rises from zero, and after a hit the white bar trails down to the main bar.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

#pragma warning disable 0649

public class PlayerInRiftUI : MonoBehaviour
{
    // --- Infos ---
    [Header("Infos")]
    [SerializeField] TextMeshProUGUI playerNameText;
    [SerializeField] TextMeshProUGUI playerLifeText;
    [SerializeField] TextMeshProUGUI playerShieldText;
    [SerializeField] Image playerCertificationImg;
    [SerializeField] Image playerLifeBarImg;
    [SerializeField] Image playerWhiteLifeBarImg;
    [SerializeField] Image playerShieldImg;
    [SerializeField] Sprite shieldSprite;
    [SerializeField] Sprite shieldBrokenSprite;
    [SerializeField] GameObject koFX;

    /// <summary>
    /// Values from the last refresh or hit. HitPlayer starts from these, not from RiftMng.
    /// </summary>
    int oldLives;
    int oldShield;
    /// <summary>
    /// While true, a refresh leaves the shield icon and text alone so the break animation can
    /// finish.
    /// </summary>
    bool isAnimatingShield;

    public void RefreshPlayerInfos()
    {
        playerNameText.text = PlayerMng.Instance.Player.Name;

        int currentLives = RiftMng.Instance.CurrentRift.PlayerLives;
        // When the last opponent perk has ID 7, its Value is added to the shown and cached lives.
        // With 8 lives and a Value of 2, the text shows 10 over the maximum.
        if (RiftMng.Instance.CurrentRift.LastOpponentPerk != null && RiftMng.Instance.CurrentRift.LastOpponentPerk.ID == 7)
        {
            currentLives += RiftMng.Instance.CurrentRift.LastOpponentPerk.Value;
        }
        playerLifeText.text = currentLives.ToString() + "<size=22>/" + RiftMng.Instance.CurrentRift.PlayerMaxLives.ToString() + "</size>";

        if (!isAnimatingShield)
        {
            playerShieldImg.gameObject.SetActive(RiftMng.Instance.CurrentRift.PlayerShield > 0);
            playerShieldText.text = RiftMng.Instance.CurrentRift.PlayerShield > 0 ? RiftMng.Instance.CurrentRift.PlayerShield.ToString() : "";
        }

        playerCertificationImg.sprite = Resources.Load<Sprite>("Certifications/" + PlayerMng.Instance.Player.CertificationLevel.ToString());

        // Fill is lives divided by maximum lives, so 6 of 10 gives 0.6. The white bar snaps to the
        // same fill and only trails during hits.
        playerLifeBarImg.fillAmount = (float)currentLives / (float)RiftMng.Instance.CurrentRift.PlayerMaxLives;
        playerWhiteLifeBarImg.fillAmount = playerLifeBarImg.fillAmount;

        oldLives = currentLives;

        // Shield gained since the last refresh. On a first refresh with shield 2, the icon pops in
        // and "+2" floats up. A drop in shield gives a negative gain and shows nothing.
        int shieldGain = RiftMng.Instance.CurrentRift.PlayerShield - oldShield;
        if (shieldGain > 0)
        {
            if (oldShield == 0)
            {
                SpawnShield();
            }

            RiftFXsUI.Instance.SpawnFadingTextFromUICameraPosition("+" + shieldGain.ToString(), true, RiftFXsUI.TEXT_COLOR.INCREASE, playerShieldText.transform.position, 1f, 1f);
        }

        oldShield = RiftMng.Instance.CurrentRift.PlayerShield;
    }

    /// <summary>
    /// The shield takes damage first unless ignoreShield is set. Shield 5 and damage 3 leaves
    /// shield 2, does not touch life, and returns. Shield 3 and damage 5 clears the shield and
    /// sends 2 to life. Equal values empty the shield and leave 0 for life. Life is clamped at 0.
    /// Only the display and cached values change.
    /// </summary>
    public void HitPlayer(int damages, bool ignoreShield = false)
    {
        koFX.gameObject.SetActive(true);
        LeanTween.cancel(koFX);
        LeanTween.delayedCall(koFX, 2f, () =>
        {
            koFX.gameObject.SetActive(false);
        });

        int shield = oldShield;
        int life = oldLives;

        if (shield > 0 && !ignoreShield)
        {
            SoundMng.Instance.PlaySFX("rift_hit_shield", 1f);

            if (shield > damages)
            {
                shield -= damages;
                playerShieldText.text = shield.ToString();

                RiftFXsUI.Instance.SpawnFadingTextFromUICameraPosition("-" + damages.ToString(), true, RiftFXsUI.TEXT_COLOR.HIT_LIFE, playerShieldText.transform.position, 1f, 1f);

                oldShield = shield;
                return;
            }
            else
            {
                damages -= shield;
                RiftFXsUI.Instance.SpawnFadingTextFromUICameraPosition("-" + shield.ToString(), true, RiftFXsUI.TEXT_COLOR.HIT_LIFE, playerShieldText.transform.position, 1f, 1f);
                shield = 0;

                oldShield = 0;
                playerShieldText.text = "";
                playerShieldImg.gameObject.SetActive(false);
            }
        }
        else
        {
            SoundMng.Instance.PlaySFX("rift_hit_lifeonly", 1f);
        }

        if (damages > 0)
        {
            life -= damages;

            if (life < 0)
            {
                life = 0;
            }

            oldLives = life;

            RiftFXsUI.Instance.SpawnFadingTextFromUICameraPosition("-" + damages.ToString(), true, RiftFXsUI.TEXT_COLOR.HIT_LIFE, koFX.transform.position, 1f, 1f);

            playerLifeText.text = life.ToString() + "<size=22>/" + RiftMng.Instance.CurrentRift.PlayerMaxLives.ToString() + "</size>";
            playerLifeBarImg.fillAmount = (float)life / (float)RiftMng.Instance.CurrentRift.PlayerMaxLives;

            // The white bar waits 0.33 seconds and then tweens from its old fill to the new fill
            // over 0.5 seconds, which shows the lost segment.
            LeanTween.delayedCall(0.33f, () =>
            {
                LeanTween.value(playerWhiteLifeBarImg.gameObject, (float value) => 
                {
                    playerWhiteLifeBarImg.fillAmount = value;
                }, playerWhiteLifeBarImg.fillAmount, playerLifeBarImg.fillAmount, 0.5f);
            });
        }
    }

    public Vector3 GetLifeBarWorldPos()
    {
        // Converts the bar position to a screen point through the UI camera, then to a world point
        // 8 units in front of the main camera.
        Vector3 screenPoint = RectTransformUtility.WorldToScreenPoint(CameraUI.Instance, playerLifeBarImg.rectTransform.position);
        Vector3 res = UnityEngine.Camera.main.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 8f));

        return res;
    }

    // --- Shield ---
    void SpawnShield()
    {
        // Cancelling earlier tweens lets the pop-in start cleanly from zero scale.
        LeanTween.cancel(playerShieldImg.gameObject);

        playerShieldImg.transform.localScale = Vector3.zero;
        LeanTween.scale(playerShieldImg.gameObject, Vector3.one, 0.25f).setEase(LeanTweenType.easeOutBack);
    }

    void BreakShield()
    {
        // The flag keeps refreshes off the shield during the 2 second fade. At 2.1 seconds, scale,
        // colour and sprite are restored, the current shield state is applied again, and the flag
        // is cleared.
        isAnimatingShield = true;
        LeanTween.scale(playerShieldImg.gameObject, Vector3.one * 5f, 2f);
        LeanTween.alpha(playerShieldImg.rectTransform, 0f, 2f);
        LeanTween.delayedCall(0.5f, () =>
        {
            playerShieldImg.sprite = shieldBrokenSprite;
        });

        LeanTween.delayedCall(2.1f, () =>
        {
            playerShieldImg.transform.localScale = Vector3.one;
            playerShieldImg.color = Color.white;
            playerShieldImg.sprite = shieldSprite;
            playerShieldImg.gameObject.SetActive(RiftMng.Instance.CurrentRift.PlayerShield > 0);
            playerShieldText.text = RiftMng.Instance.CurrentRift.PlayerShield > 0 ? RiftMng.Instance.CurrentRift.PlayerShield.ToString() : "";
            isAnimatingShield = false;
        });
    }

    public void BounceLife()
    {
        // The life text scales to 1.25 and back, 0.1 seconds each way.
        LeanTween.scale(playerLifeText.gameObject, Vector3.one * 1.25f, 0.1f).setOnComplete(() =>
        {
            LeanTween.scale(playerLifeText.gameObject, Vector3.one, 0.1f);
        });
    }
}
