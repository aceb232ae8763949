/*
 * Spawns short-lived UI effects under fxParent: floating or moving texts, slash marks, flying
 * images, particle bursts, a star projectile from a card, and full-screen level, anniversary,
 * grade, rank-up and win animations. Variants that take world or camera positions convert them to
 * screen points through RectTransformUtility and pass them to a core spawn method. That method
 * instantiates a prefab, chains LeanTween tweens, and destroys the instance when the last tween
 * ends. The large animations toggle preassigned groups and run an optional callback once they
 * finish.
 */
using DG.Tweening;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GenericFXsUI : MonoBehaviour
{
    public static GenericFXsUI Instance;

    [Header("Prefabs")]
    [SerializeField]
    GameObject spawnableTextPrefab = null;
    [SerializeField]
    GameObject spawnableText2Prefab = null;
    [SerializeField]
    GameObject spawnableSlashPrefab = null;
    [SerializeField]
    GameObject spawnableImagePrefab = null;
    [SerializeField]
    GameObject starsProjectilePrefab = null;
    [SerializeField]
    GameObject spawnableParticlesPrefab = null;
    [Header("Parents")]
    [SerializeField]
    Transform fxParent = null;
    [Header("Colors")]
    [SerializeField]
    Color normalColor = new Color();
    [SerializeField]
    Color decreaseColor = new Color();
    [SerializeField]
    Color increaseColor = new Color();
    [SerializeField]
    Color hitLifeColor = new Color();
    [SerializeField]
    Color poisonColor = new Color();
    [Header("Sprites")]
    [SerializeField]
    Sprite heartSprite = null;

    [Header("Level up zone")]
    [SerializeField]
    GameObject levelUpGroup = null;
    [SerializeField]
    GameObject levelUpTextGroup = null;
    [SerializeField]
    TextMeshProUGUI levelLabelText = null;
    [SerializeField]
    TextMeshProUGUI levelText = null;
    [Header("Urbanniversary zone")]
    [SerializeField]
    GameObject urbanniversaryGroup = null;
    [SerializeField]
    GameObject urbanniversaryTextGroup = null;
    [SerializeField]
    TextMeshProUGUI urbanniversaryText = null;
    [Header("Grade zone")]
    [SerializeField]
    GameObject gradeGroup = null;
    [SerializeField]
    GameObject gradeTextGroup = null;
    [SerializeField]
    TextMeshProUGUI gradeLabelText = null;
    [SerializeField]
    TextMeshProUGUI gradeText = null;
    [Header("Rank up zone")]
    [SerializeField]
    Sprite[] efcSprites = null;
    [SerializeField]
    GameObject rankUpGroup = null;
    [SerializeField]
    Image rankUpImg = null;
    [SerializeField]
    TextMeshProUGUI rankUpText = null;

    [Header("Valleno win zone")]
    [SerializeField]
    GameObject winVallenoGroup = null;

    [Header("Particles")]
    [SerializeField]
    GameObject particlesGroup = null;

    #region Enums
    /// <summary>
    /// Chooses the fill color and underlay in SpawnMovingText; the underlay is white for DECREASE
    /// and HIT_LIFE and black for the others.
    /// </summary>
    public enum TEXT_COLOR
    {
        NORMAL = 0,
        DECREASE,
        INCREASE,
        HIT_LIFE,
        POISON
    }

    #endregion

    #region Behaviour
    /// <summary>
    /// Instance is assigned in the constructor, so it refers to the last constructed component.
    /// </summary>
    public GenericFXsUI()
    {
        Instance = this;
    }

    /// <summary>
    /// Read-only access to the serialized colors that SpawnMovingText applies per TEXT_COLOR.
    /// </summary>
    public Color NormalColor
    {
        get
        {
            return normalColor;
        }
    }
    public Color DecreaseColor
    {
        get
        {
            return decreaseColor;
        }
    }
    public Color IncreaseColor
    {
        get
        {
            return increaseColor;
        }
    }
    public Color HitLifeColor
    {
        get
        {
            return hitLifeColor;
        }
    }
    public Color PoisonColor
    {
        get
        {
            return poisonColor;
        }
    }
    #endregion

    #region Utils
    #endregion

    #region Helpers
    /// <summary>
    /// Converts the world point through the main camera to screen space, then floats the text 50
    /// units up or down.
    /// </summary>
    public void SpawnFadingTextFromWorldPosition(string text, bool goUp, TEXT_COLOR textColor, Vector3 from, float fadeDuration, float scale = 1f, bool alternate = false)
    {
        SpawnFadingText(text, goUp, textColor, RectTransformUtility.WorldToScreenPoint(Camera.main, from), fadeDuration, scale, alternate);
    }
    public void SpawnFadingTextFromUICameraPosition(string text, bool goUp, TEXT_COLOR textColor, Vector3 from, float fadeDuration, float scale = 1f, bool alternate = false)
    {
        SpawnFadingText(text, goUp, textColor, RectTransformUtility.WorldToScreenPoint(CameraUI.Instance, from), fadeDuration, scale, alternate);
    }
    /// <summary>
    /// The end point is the start shifted 50 units on y; for example, starting at (200, 300) with
    /// goUp true, the text moves to (200, 350) over fadeDuration.
    /// </summary>
    public void SpawnFadingText(string text, bool goUp, TEXT_COLOR textColor, Vector3 from, float fadeDuration, float scale = 1f, bool alternate = false)
    {
        SpawnMovingText(text, textColor, from, from + new Vector3(0f, goUp ? 50f : -50f, 0f), fadeDuration, scale, alternate);
    }

    public void SpawnMovingTextFromWorldPosition(string text, TEXT_COLOR textColor, Vector3 from, Vector3 to, float fadeDuration, float scale = 1f, bool alternate = false)
    {
        SpawnMovingText(text, textColor, RectTransformUtility.WorldToScreenPoint(Camera.main, from), RectTransformUtility.WorldToScreenPoint(Camera.main, to), fadeDuration, scale, alternate);
    }
    public void SpawnMovingText(string text, TEXT_COLOR textColor, Vector3 from, Vector3 to, float fadeDuration, float scale = 1f, bool alternate = false)
    {
        // alternate picks the second text prefab. The instance is parented without keeping world
        // position and then placed at the screen point.
        GameObject sTP = Instantiate(alternate ? spawnableText2Prefab : spawnableTextPrefab, fxParent, false);
        sTP.transform.position = from;
        // A zero y scale at the start lets the pop tween below open the text vertically.
        sTP.transform.localScale = new Vector3(1f, 0f, 1f) * scale;

        TextMeshProUGUI tSTP = sTP.GetComponent<TextMeshProUGUI>();
        tSTP.text = text;
        // An enum value outside these cases leaves the prefab's own color and underlay.
        switch (textColor)
        {
            case TEXT_COLOR.NORMAL:
                tSTP.color = normalColor;
                tSTP.fontMaterial.SetColor("_UnderlayColor", Color.black);
                break;
            case TEXT_COLOR.DECREASE:
                tSTP.color = decreaseColor;
                tSTP.fontMaterial.SetColor("_UnderlayColor", Color.white);
                break;
            case TEXT_COLOR.INCREASE:
                tSTP.color = increaseColor;
                tSTP.fontMaterial.SetColor("_UnderlayColor", Color.black);
                break;
            case TEXT_COLOR.HIT_LIFE:
                tSTP.color = hitLifeColor;
                tSTP.fontMaterial.SetColor("_UnderlayColor", Color.white);
                break;
            case TEXT_COLOR.POISON:
                tSTP.color = poisonColor;
                tSTP.fontMaterial.SetColor("_UnderlayColor", Color.black);
                break;
        }
        // Marks the material dirty so TextMeshPro applies the underlay color just set.
        tSTP.SetMaterialDirty();
        tSTP.alpha = 1f;

        // Alpha runs from 1 to 0 over the same fadeDuration as the move, so the text is invisible
        // when the move ends.
        LeanTween.value(sTP, value =>
        {
            tSTP.alpha = value;
        }, 1f, 0f, fadeDuration);

        // Pop: stretches to (2, 3, 2) times scale in 0.15 s, then settles to scale in another 0.15
        // s, independent of fadeDuration.
        LeanTween.scale(sTP, new Vector3(2f, 3f, 2f) * scale, 0.15f).setOnComplete(() =>
        {
            LeanTween.scale(sTP, new Vector3(1f, 1f, 1f) * scale, 0.15f);
        });
        // Only the move's completion destroys the object, so fadeDuration sets its lifetime.
        LeanTween.move(sTP, to, fadeDuration).setOnComplete(() =>
        {
            Destroy(sTP);
        });
    }


    public void SpawnSlashFromWorldPosition(Vector3 pos, float fadeDuration, float scale = 1f)
    {
        SpawnSlash(RectTransformUtility.WorldToScreenPoint(Camera.main, pos), fadeDuration, scale);
    }

    public void SpawnSlash(Vector3 pos, float fadeDuration, float scale = 1f)
    {
        // The duration is split into tenths: fill in 1/10, hold 5/10, then fade and grow to 1.5x
        // in 4/10. With fadeDuration 1 s that gives 0.1 s, 0.5 s and 0.4 s.
        float fadeDurationFragment = fadeDuration / 10f;

        GameObject sSP = Instantiate(spawnableSlashPrefab, fxParent, false);
        sSP.transform.position = pos;
        sSP.transform.localScale = Vector3.one * scale;

        // The fill starts empty from origin 0, so the slash appears to be drawn across.
        sSP.GetComponent<Image>().fillAmount = 0f;
        sSP.GetComponent<Image>().fillOrigin = 0;
        LeanTween.value(sSP, value =>
        {
            sSP.GetComponent<Image>().fillAmount = value;
        }, 0f, 1f, fadeDurationFragment).setOnComplete(() =>
        {
            LeanTween.delayedCall(fadeDurationFragment * 5f, () =>
            {
                LeanTween.color(sSP.GetComponent<RectTransform>(), new Color(1f, 1f, 1f, 0f), fadeDurationFragment * 4);
                LeanTween.scale(sSP, Vector3.one * scale * 1.5f, fadeDurationFragment * 4f).setOnComplete(() =>
                {
                    // Destruction waits for the scale tween, which has the same length as the
                    // color fade.
                    Destroy(sSP);
                });
            });
        });
    }


    public void SpawnImageFromUICameraPosition(Sprite sprite, Vector3 from, Vector3 to, float fadeDuration, float scale = 1f, Action cb = null)
    {
        SpawnImage(sprite, RectTransformUtility.WorldToScreenPoint(CameraUI.Instance, from), RectTransformUtility.WorldToScreenPoint(CameraUI.Instance, to), fadeDuration, scale, cb);
    }
    public void SpawnImageFromWorldPosition(Sprite sprite, Vector3 from, Vector3 to, float fadeDuration, float scale = 1f, Action cb = null)
    {
        SpawnImage(sprite, RectTransformUtility.WorldToScreenPoint(Camera.main, from), RectTransformUtility.WorldToScreenPoint(Camera.main, to), fadeDuration, scale, cb);
    }
    public void SpawnImageFromCameraPosition(Camera camera, Sprite sprite, Vector3 from, Vector3 to, float fadeDuration, float scale = 1f, Action cb = null)
    {
        SpawnImage(sprite, RectTransformUtility.WorldToScreenPoint(camera, from), RectTransformUtility.WorldToScreenPoint(camera, to), fadeDuration, scale, cb);
    }
    /// <summary>
    /// The lifetime matches the move's fadeDuration: grow with overshoot in 1/4, hold 1/2, shrink
    /// in 1/4. For example, 2 s gives 0.5 s, 1 s and 0.5 s.
    /// </summary>
    public void SpawnImage(Sprite sprite, Vector3 from, Vector3 to, float fadeDuration, float scale = 1f, Action cb = null)
    {
        GameObject sIP = Instantiate(spawnableImagePrefab, fxParent, false);
        sIP.transform.position = from;
        sIP.transform.localScale = Vector3.zero;

        sIP.GetComponent<Image>().sprite = sprite;
        // easeInCubic starts the flight slowly and speeds it up toward the target.
        LeanTween.move(sIP, to, fadeDuration).setEase(LeanTweenType.easeInCubic);

        LeanTween.scale(sIP, Vector3.one * scale, fadeDuration / 4f).setEase(LeanTweenType.easeOutBack).setOnComplete(() =>
        {
            LeanTween.delayedCall(fadeDuration / 2f, () =>
            {
                LeanTween.scale(sIP, Vector3.zero, fadeDuration / 4f).setEase(LeanTweenType.easeInCubic).setOnComplete(() =>
                {
                    // cb runs after the shrink ends and the instance is destroyed, so callers can
                    // chain on the image's arrival.
                    Destroy(sIP);
                    if (cb != null)
                    {
                        cb();
                    }
                });
            });
        });
    }


    public void SpawnParticlesFromUICameraPosition(Vector3 pos, float scale = 1f, Action cb = null)
    {
        SpawnParticles(RectTransformUtility.WorldToScreenPoint(CameraUI.Instance, pos), scale, cb);
    }
    public void SpawnParticlesFromWorldPosition(Vector3 pos, float scale = 1f, Action cb = null)
    {
        SpawnParticles(RectTransformUtility.WorldToScreenPoint(Camera.main, pos), scale, cb);
    }
    public void SpawnParticlesFromCameraPosition(Camera camera, Vector3 pos, float scale = 1f, Action cb = null)
    {
        SpawnParticles(RectTransformUtility.WorldToScreenPoint(camera, pos), scale, cb);
    }
    public void SpawnParticles(Vector3 from, float scale = 1f, Action cb = null)
    {
        GameObject sIP = Instantiate(spawnableParticlesPrefab, fxParent, false);
        sIP.transform.position = from;
        sIP.transform.localScale = Vector3.one * scale;

        // The particle instance lives a fixed 0.5 s whatever its effect length, then cb runs.
        LeanTween.delayedCall(0.5f, () =>
        {
            Destroy(sIP);
            if (cb != null)
            {
                cb();
            }
        });
    }


    public void BounceGameObject(GameObject go, Vector3 baseScale, float magnitude, float duration)
    {
        // Duration in tenths: grow to baseScale times magnitude in 5/10, dip to 0.9 times
        // baseScale in 4/10, spring back to baseScale in 1/10. With duration 1 s that gives 0.5 s,
        // 0.4 s and 0.1 s.
        float durationFragment = duration / 10f;

        // Cancelling first stops an earlier bounce from fighting this one. baseScale should be the
        // resting scale, since a cancelled bounce can leave the object mid-grow.
        LeanTween.cancel(go);

        LeanTween.scale(go, baseScale * magnitude, durationFragment * 5f).setEase(LeanTweenType.easeOutExpo).setOnComplete(() =>
        {
            LeanTween.scale(go, baseScale * 0.9f, durationFragment * 4f).setEase(LeanTweenType.easeInExpo).setOnComplete(() =>
            {
                LeanTween.scale(go, baseScale, durationFragment * 1f).setEase(LeanTweenType.easeOutElastic);
            });
        });
    }



    public void ThrowStarsTo(CardPrefab card, Vector3 to, float duration)
    {
        // The projectile is parented to the card and starts at its StarLayout.
        GameObject sPP = Instantiate(starsProjectilePrefab, card.transform, false);
        sPP.transform.position = card.StarLayout.position;
        // It flies to the target x and z offset by +2 and +1 while keeping its own height.
        LeanTween.move(sPP, new Vector3(to.x + 2f, sPP.transform.position.y, to.z + 1f), duration).setOnComplete(() =>
        {
            Destroy(sPP);
        });
    }


    /// <summary>
    /// Sequence: the group pops in over 0.33 s. After 0.5 s the old level fades and zooms 10x, then
    /// the new level pops in. After another 1 s the whole group zooms 10x and fades, hides, and
    /// calls onAnimationComplete.
    /// </summary>
    public void ShowLevelUpAnim(int fromLevel, int toLevel, System.Action onAnimationComplete)
    {
        // Turning the particle group off and on again restarts its effects from the beginning.
        particlesGroup.gameObject.SetActive(false);
        particlesGroup.gameObject.SetActive(true);

        // The delayed steps are tied to levelUpTextGroup, so cancelling it also drops pending
        // steps from an earlier run.
        LeanTween.cancel(levelUpTextGroup);
        LeanTween.cancel(levelText.gameObject);

        levelUpGroup.SetActive(true);

        // Pivot x starts at 0 and is tweened to 0.5 during the zoom, which shifts the point the
        // old text grows from.
        levelText.rectTransform.pivot = new Vector2(0f, 0.5f);
        levelText.text = TextUtils.ToDisplayedLevel(fromLevel, true);
        levelText.alpha = 1f;
        levelLabelText.alpha = 1f;

        levelUpTextGroup.transform.localScale = Vector3.zero;
        SoundMng.Instance.PlaySFX("player_levelup", 1f);
        LeanTween.scale(levelUpTextGroup, Vector3.one, 0.33f).setOnComplete(() =>
        {
            LeanTween.delayedCall(levelUpTextGroup, 0.5f, () =>
            {
                TweenUtils.AlphaText(levelText, 0f, 0.3f);
                LeanTween.value(levelUpTextGroup, value =>
                {
                    levelText.rectTransform.pivot = new Vector2(value, 0.5f);
                }, 0f, 0.5f, 0.29f);

                LeanTween.scale(levelText.gameObject, Vector3.one * 10f, 0.33f).setOnComplete(() =>
                {
                    // Scale, alpha and pivot are reset so the new level starts from the same state
                    // as the old one.
                    levelText.transform.localScale = Vector3.zero;
                    levelText.alpha = 1f;
                    levelText.rectTransform.pivot = new Vector2(0f, 0.5f);
                    levelText.text = TextUtils.ToDisplayedLevel(toLevel, true);

                    LeanTween.scale(levelText.gameObject, Vector3.one, 0.33f).setEase(LeanTweenType.easeOutBack);
                    LeanTween.delayedCall(levelUpTextGroup, 1f, () =>
                    {
                        TweenUtils.AlphaText(levelText, 0f, 0.33f);
                        TweenUtils.AlphaText(levelLabelText, 0f, 0.33f);
                        LeanTween.scale(levelUpTextGroup, Vector3.one * 10f, 0.33f).setOnComplete(() =>
                        {
                            levelUpGroup.SetActive(false);
                            if (onAnimationComplete != null)
                            {
                                onAnimationComplete();
                            }
                        });
                    });
                });
            });
        }).setEase(LeanTweenType.easeOutBack);
    }


    /// <summary>
    /// Pops the text group in over 0.75 s and restarts the particles. After a 2 s hold it fades and
    /// zooms the group 10x, then hides it and calls the callback.
    /// </summary>
    public void ShowUrbanniversaryAnim(System.Action onAnimationComplete)
    {
        LeanTween.cancel(urbanniversaryTextGroup);

        urbanniversaryGroup.SetActive(true);

        urbanniversaryText.alpha = 1f;

        urbanniversaryTextGroup.transform.localScale = Vector3.zero;
        SoundMng.Instance.PlaySFX("player_levelup", 1f);
        LeanTween.scale(urbanniversaryTextGroup, Vector3.one, 0.75f).setOnComplete(() =>
        {
            particlesGroup.gameObject.SetActive(false);
            particlesGroup.gameObject.SetActive(true);

            LeanTween.delayedCall(urbanniversaryTextGroup, 2f, () =>
            {
                TweenUtils.AlphaText(urbanniversaryText, 0f, 0.75f);
                LeanTween.scale(urbanniversaryTextGroup, Vector3.one * 10f, 0.75f).setOnComplete(() =>
                {
                    urbanniversaryGroup.SetActive(false);
                    if (onAnimationComplete != null)
                    {
                        onAnimationComplete();
                    }
                });
            });
        }).setEase(LeanTweenType.easeOutBack);
    }

    /// <summary>
    /// Follows the level-up sequence with grade strings and a different sound. The hold is 0.75 s
    /// instead of 0.5 s, and the pivot slides only to 0.25.
    /// </summary>
    public void ShowGradeUpAnim(string oldGrade, string newGrade, System.Action onAnimationComplete)
    {
        particlesGroup.gameObject.SetActive(false);
        particlesGroup.gameObject.SetActive(true);

        LeanTween.cancel(gradeTextGroup);
        LeanTween.cancel(gradeText.gameObject);

        gradeGroup.SetActive(true);

        gradeText.rectTransform.pivot = new Vector2(0f, 0.5f);
        gradeText.text = oldGrade;
        gradeText.alpha = 1f;
        gradeLabelText.alpha = 1f;

        gradeTextGroup.transform.localScale = Vector3.zero;
        SoundMng.Instance.PlaySFX("teambattles_ko", 1f);
        LeanTween.scale(gradeTextGroup, Vector3.one, 0.33f).setOnComplete(() =>
        {
            LeanTween.delayedCall(gradeTextGroup, 0.75f, () =>
            {
                TweenUtils.AlphaText(gradeText, 0f, 0.3f);
                LeanTween.value(gradeTextGroup, value =>
                {
                    gradeText.rectTransform.pivot = new Vector2(value, 0.5f);
                }, 0f, 0.25f, 0.29f);

                LeanTween.scale(gradeText.gameObject, Vector3.one * 10f, 0.33f).setOnComplete(() =>
                {
                    gradeText.transform.localScale = Vector3.zero;
                    gradeText.alpha = 1f;
                    gradeText.rectTransform.pivot = new Vector2(0f, 0.5f);
                    gradeText.text = newGrade;

                    LeanTween.scale(gradeText.gameObject, Vector3.one, 0.33f).setEase(LeanTweenType.easeOutBack);
                    LeanTween.delayedCall(gradeTextGroup, 1f, () =>
                    {
                        TweenUtils.AlphaText(gradeText, 0f, 0.33f);
                        TweenUtils.AlphaText(gradeLabelText, 0f, 0.33f);
                        LeanTween.scale(gradeTextGroup, Vector3.one * 10f, 0.33f).setOnComplete(() =>
                        {
                            gradeGroup.SetActive(false);
                            if (onAnimationComplete != null)
                            {
                                onAnimationComplete();
                            }
                        });
                    });
                });
            });
        }).setEase(LeanTweenType.easeOutBack);
    }

    /// <summary>
    /// Old league name and sprite appear over 0.15 s and hold 1.15 s, then zoom 15x and fade over
    /// 0.25 s. 0.5 s after that step starts, the new rank replaces them and holds 1.15 s. The image
    /// then fades while the text collapses horizontally, and the group hides and the callback runs.
    /// </summary>
    public void ShowRankUpAnim(int fromRank, int toRank, System.Action onAnimationComplete)
    {
        LeanTween.cancel(rankUpText.gameObject);
        LeanTween.cancel(rankUpImg.gameObject);

        rankUpGroup.SetActive(true);

        rankUpText.text = ModesConfig.GetEFCLeagueName(fromRank);
        rankUpText.transform.localScale = new Vector3(0f, 1f, 1f);
        LeanTween.scaleX(rankUpText.gameObject, 1f, 0.15f);
        // fromRank and toRank index efcSprites directly, so each must be within the array's
        // bounds.
        rankUpImg.sprite = efcSprites[fromRank];
        rankUpImg.color = new Color(1f, 1f, 1f, 0f);
        LeanTween.color(rankUpImg.rectTransform, new Color(1f, 1f, 1f, 1f), 0.15f);
        SoundMng.Instance.PlaySFX("player_levelup", 1f);
        // Each delayed step is tied to rankUpImg, which the opening cancel clears when the
        // animation is replayed.
        LeanTween.delayedCall(rankUpImg.gameObject, 1.15f, () =>
        {
            LeanTween.scale(rankUpImg.gameObject, Vector3.one * 15f, 0.25f);
            LeanTween.color(rankUpImg.rectTransform, new Color(1f, 1f, 1f, 0f), 0.25f);
            LeanTween.scale(rankUpText.gameObject, Vector3.one * 15f, 0.25f);
            TweenUtils.AlphaText(rankUpText, 0f, 0.25f);
            LeanTween.delayedCall(rankUpImg.gameObject, 0.5f, () =>
            {
                rankUpText.text = ModesConfig.GetEFCLeagueName(toRank);
                rankUpText.transform.localScale = Vector3.zero;
                LeanTween.scale(rankUpText.gameObject, Vector3.one, 0.15f);
                TweenUtils.AlphaText(rankUpText, 1f, 0.25f);
                rankUpImg.sprite = efcSprites[toRank];
                rankUpImg.transform.localScale = Vector3.zero;
                LeanTween.scale(rankUpImg.gameObject, Vector3.one, 0.15f);
                LeanTween.color(rankUpImg.rectTransform, new Color(1f, 1f, 1f, 1f), 0.15f);
                LeanTween.delayedCall(rankUpImg.gameObject, 1.15f, () =>
                {
                    LeanTween.color(rankUpImg.rectTransform, new Color(1f, 1f, 1f, 0f), 0.25f);
                    // The 0.26 s scaleX tween ends just after the 0.25 s fade, and its completion
                    // ends the animation.
                    LeanTween.scaleX(rankUpText.gameObject, 0f, 0.26f).setOnComplete(() =>
                    {
                        rankUpGroup.SetActive(false);
                        if (onAnimationComplete != null)
                        {
                            onAnimationComplete();
                        }
                    });
                });
            });
        });
    }

    public void ShowVallenoWon()
    {
        // Cancelling drops a pending hide from an earlier call, and toggling the group off then on
        // restarts its content.
        LeanTween.cancel(winVallenoGroup);
        winVallenoGroup.SetActive(false);
        SoundMng.Instance.PlaySFX("slotmachine_supermegawin_*", 1f);
        winVallenoGroup.SetActive(true);
        // Hides the group after 4 s unless HideVallenoWon cancels this call and hides it earlier.
        LeanTween.delayedCall(winVallenoGroup, 4f, () =>
        {
            winVallenoGroup.SetActive(false);
        });
    }

    public void HideVallenoWon()
    {
        LeanTween.cancel(winVallenoGroup);
        winVallenoGroup.SetActive(false);
    }

    public void ShowConfettisParticles()
    {
        // Plays the level-up sound and restarts the shared particle group, with no other
        // animation.
        SoundMng.Instance.PlaySFX("player_levelup", 1f);

        particlesGroup.gameObject.SetActive(false);
        particlesGroup.gameObject.SetActive(true);
    }



    #endregion

}
