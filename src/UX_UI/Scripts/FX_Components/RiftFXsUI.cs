/*
 * Spawns short-lived UI effects under one parent transform: coloured floating text, slash wipes,
 * sprites, star projectiles, scale bounces and chained character dialog bubbles. Each
 * FromWorldPosition or FromUICameraPosition wrapper converts a point to screen space with
 * RectTransformUtility, using Camera.main or CameraUI.Instance. It then calls a screen-space
 * method that instantiates a prefab and animates it with LeanTween. Moving text, slashes, images,
 * stars and dialog bubbles destroy themselves in a tween completion callback. SpawnNonMovingText
 * instead returns its object alive, so the caller owns its cleanup.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RiftFXsUI : MonoBehaviour
{
    /// <summary>
    /// Set by the constructor, so each newly constructed instance overwrites it and the last one
    /// wins.
    /// </summary>
    public static RiftFXsUI Instance;

    [Header("Prefabs")]
    [SerializeField] private GameObject spawnableTextPrefab;
    [SerializeField] private GameObject spawnableText2Prefab;
    [SerializeField] private GameObject spawnableSlashPrefab;
    [SerializeField] private GameObject spawnableImagePrefab;
    [SerializeField] private GameObject starsProjectilePrefab;

    [Header("Parents")]
    [SerializeField] private Transform fxParent;
    
    [Header("Colors")]
    [SerializeField] private Color normalColor;
    [SerializeField] private Color decreaseColor;
    [SerializeField] private Color increaseColor;
    [SerializeField] private Color hitLifeColor;
    [SerializeField] private Color poisonColor;
    
    [Header("Sprites")]
    [SerializeField] private Sprite heartSprite;
    
    /// <summary>
    /// Picks both the fill colour and the underlay: NORMAL, INCREASE and POISON get a black
    /// underlay, DECREASE and HIT_LIFE a white one.
    /// </summary>
    public enum TEXT_COLOR
    {
        NORMAL,
        DECREASE,
        INCREASE,
        HIT_LIFE,
        POISON
    }

    public Color NormalColor => normalColor;
    public Color DecreaseColor => decreaseColor;
    public Color IncreaseColor => increaseColor;
    public Color HitLifeColor => hitLifeColor;
    public Color PoisonColor => poisonColor;

    [Header("Dialogs")]
    [SerializeField] private GameObject fightDialogUIPrefab;

    /// <summary>
    /// Registers this object as Instance when Unity constructs it, before Awake or Start would run.
    /// </summary>
    public RiftFXsUI()
    {
        Instance = this;
    }

    public GameObject SpawnStaticTextFromUICameraPosition(string text, bool goUp, TEXT_COLOR textColor, Vector3 from, float fadeDuration, float scale = 1f,
        bool alternate = false)
    {
        // WorldToScreenPoint returns a Vector2, so the screen point passed on has z equal to zero.
        return SpawnStaticText(text, goUp, textColor, RectTransformUtility.WorldToScreenPoint(CameraUI.Instance, from), fadeDuration, scale, alternate);
    }
    
    public GameObject SpawnStaticText(string text, bool goUp, TEXT_COLOR textColor, Vector3 from, float fadeDuration, float scale = 1f,
        bool alternate = false)
    {
        // The end point is 50 units above or below the start, e.g. from (100, 200, 0) with goUp
        // gives (100, 250, 0).
        return SpawnNonMovingText(text, textColor, from, from + new Vector3(0, (goUp ? 50 : -50), 0), fadeDuration, scale, alternate);
    }

    public GameObject SpawnNonMovingText(string text, TEXT_COLOR textColor, Vector3 from, Vector3 to, float fadeDuration, float scale = 1f,
        bool alternate = false)
    {
        // The prefab is parented without keeping world position, then its world position is set
        // directly to the screen-space point.
        var sTP =  Instantiate(alternate ? spawnableText2Prefab : spawnableTextPrefab, fxParent, false);
        sTP.transform.position = from;
        // Starts with zero height so the text pops open: it grows to (2, 3, 2) times scale in
        // 0.15s, then settles to scale in another 0.15s.
        sTP.transform.localScale = new Vector3(1f, 0f, 1f) * scale;

        var tSTP = sTP.GetComponent<TextMeshProUGUI>();
        tSTP.text = text;

        switch (textColor)
        {
            case TEXT_COLOR.NORMAL:
                tSTP.color = normalColor;
                // The underlay colour is set on fontMaterial, so it changes only this text's
                // material and not the font asset's.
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

        // Marks the material dirty so the new underlay colour is redrawn.
        tSTP.SetMaterialDirty();

        tSTP.alpha = 1f;
        
        LeanTween.scale(sTP, new Vector3(2, 3, 2) *  scale, 0.15f).setOnComplete(() =>
        {
            // The caller owns this object and may destroy it within the first 0.15s, so the second
            // scale runs only if it still exists.
            if (sTP != null)
            {
                LeanTween.scale(sTP, new Vector3(1, 1, 1) *  scale, 0.15f);
            }
        });
        
        // There is no fade and no Destroy here: the text stays visible at the end point until the
        // caller removes the returned object.
        LeanTween.move(sTP, to, fadeDuration);

        return sTP;
    }

    public void SpawnFadingTextFromWorldPosition(string text, bool goUp, TEXT_COLOR textColor, Vector3 from, float fadeDuration, float scale = 1f,
        bool alternate = false)
    {
        // Converts through the main game camera, not the UI camera.
        SpawnFadingText(text, goUp, textColor, RectTransformUtility.WorldToScreenPoint(Camera.main, from), fadeDuration, scale, alternate);
    }
    
    public void SpawnFadingTextFromUICameraPosition(string text, bool goUp, TEXT_COLOR textColor, Vector3 from, float fadeDuration = 1f, float scale = 1f,
        bool alternate = false)
    {
        SpawnFadingText(text, goUp, textColor, RectTransformUtility.WorldToScreenPoint(CameraUI.Instance, from), fadeDuration, scale, alternate);
    }
    
    public void SpawnFadingText(string text, bool goUp, TEXT_COLOR textColor, Vector3 from, float fadeDuration, float scale = 1f,
        bool alternate = false)
    {
        // Same 50-unit vertical offset as SpawnStaticText, but the text fades and is destroyed.
        SpawnMovingText(text, textColor, from, from + new Vector3(0, (goUp ? 50 : -50), 0), fadeDuration, scale, alternate);
    }

    public void SpawnMovingTextFromWorldPosition(string text, TEXT_COLOR textColor, Vector3 from, Vector3 to, float fadeDuration, float scale = 1f, bool alternate = false)
    {
        // Both endpoints are converted, so to is a world position here, unlike SpawnMovingText,
        // which takes screen points.
        SpawnMovingText(text, textColor, RectTransformUtility.WorldToScreenPoint(Camera.main, from), RectTransformUtility.WorldToScreenPoint(Camera.main, to),
            fadeDuration, scale, alternate);
    }

    public void SpawnMovingText(string text, TEXT_COLOR textColor, Vector3 from, Vector3 to, float fadeDuration, float scale = 1f, bool alternate = false)
    {
        var sTP =  Instantiate(alternate ? spawnableText2Prefab : spawnableTextPrefab, fxParent, false);
        sTP.transform.position = from;
        sTP.transform.localScale = new Vector3(1f, 0f, 1f) * scale;

        var tSTP = sTP.GetComponent<TextMeshProUGUI>();
        tSTP.text = text;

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

        tSTP.SetMaterialDirty();

        tSTP.alpha = 1f;
        
        // The fade and the move share fadeDuration, so the text reaches zero alpha exactly when
        // the move ends and the object is destroyed.
        LeanTween.value(sTP, value => tSTP.alpha = value, 1f, 0f, fadeDuration);
        LeanTween.scale(sTP, new Vector3(2, 3, 2) *  scale, 0.15f).setOnComplete(() =>
        {
            LeanTween.scale(sTP, new Vector3(1, 1, 1) *  scale, 0.15f);
        });

        // Destruction hangs on the move's completion, so fadeDuration sets the text's whole
        // lifetime.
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
        // The slash timeline is split into tenths: one to fill, five to hold, four to fade and
        // grow. With fadeDuration 1 that is 0.1s, 0.5s, then 0.4s.
        var fadeDurationFragment = fadeDuration / 10;
        
        var sSP =  Instantiate(spawnableSlashPrefab, fxParent, false);
        sSP.transform.position = pos;
        sSP.transform.localScale = Vector3.one * scale;

        // Fill starts empty from origin 0, so the wipe draws in from that edge; which edge that is
        // depends on the fill method set on the prefab.
        sSP.GetComponent<Image>().fillAmount = 0f;
        sSP.GetComponent<Image>().fillOrigin = 0;
        
        LeanTween.value(sSP, value => sSP.GetComponent<Image>().fillAmount = value, 0f, 1f, fadeDurationFragment).setOnComplete(() =>
        {
            LeanTween.delayedCall(fadeDurationFragment * 5, () =>
            {
                // Tints to transparent white while the scale grows to 1.5 times; both last four
                // tenths, and Destroy is attached to the scale.
                LeanTween.color( sSP.GetComponent<RectTransform>(), new Color(1, 1, 1, 0), (fadeDurationFragment * 4));
                LeanTween.scale(sSP, Vector3.one * scale * 1.5f, fadeDurationFragment * 4).setOnComplete(
                    () =>
                    {
                        Destroy(sSP);
                    });
            });
        });
    }

    public void SpawnImageFromUICameraPosition(Sprite sprite, Vector3 from, Vector3 to, float fadeDuration, float scale = 1)
    {
        // Only from is converted; to is used unchanged, so it must already be a screen-space
        // point.
        SpawnImage(sprite, RectTransformUtility.WorldToScreenPoint(CameraUI.Instance, from), to, fadeDuration, scale);
    }
    
    public void SpawnImageFromWorldPosition(Sprite sprite, Vector3 from, Vector3 to, float fadeDuration, float scale = 1)
    {
        SpawnImage(sprite, RectTransformUtility.WorldToScreenPoint(Camera.main, from), to, fadeDuration, scale);
    }

    /// <summary>
    /// The move spans all of fadeDuration, while the scale grows from zero over a quarter, holds
    /// for half, then shrinks over a quarter. E.g. 2s gives 0.5s, 1s and 0.5s, ending with Destroy.
    /// </summary>
    public void SpawnImage(Sprite sprite, Vector3 from, Vector3 to, float fadeDuration, float scale = 1)
    {
        var sIP = Instantiate(spawnableImagePrefab, fxParent, false);
        sIP.transform.position = from;
        sIP.transform.localScale = Vector3.zero;
        
        sIP.GetComponent<Image>().sprite = sprite;
        
        LeanTween.move(sIP, to, fadeDuration);
        LeanTween.scale(sIP, Vector3.one * scale, fadeDuration / 4).setOnComplete(() =>
        {
            LeanTween.delayedCall(fadeDuration / 2, () =>
            {
                LeanTween.scale(sIP, Vector3.zero, fadeDuration / 4).setOnComplete(() =>
                {
                    Destroy(sIP);
                });
            });
        });
    }

    /// <summary>
    /// Runs in tenths of duration: up to magnitude times the base over five, down to a tenth of
    /// magnitude over four, then back to the base over one. With magnitude 2 and duration 1, it
    /// reaches 2x at 0.5s, 0.2x at 0.9s and 1x at 1.0s.
    /// </summary>
    public void BounceGameObject(GameObject go, float magnitude, float duration)
    {
        // Read at call time, so the object ends on whatever scale it had when called.
        var baseScale = go.transform.localScale;
        var durationFragment = duration / 10;

        LeanTween.scale(go, baseScale * magnitude, durationFragment * 5).setEase(LeanTweenType.easeOutExpo).setOnComplete(() =>
        {
            LeanTween.scale(go, baseScale * (magnitude * 0.1f), durationFragment * 4).setEase(LeanTweenType.easeInExpo).setOnComplete(() =>
            {
                LeanTween.scale(go, baseScale, durationFragment).setEase(LeanTweenType.easeOutElastic);
            });
        });
    }

    public void ThrowStarsTo(CardPrefab card, Vector3 to, float duration)
    {
        // The projectile is parented to the card and starts at the card's StarLayout position.
        var sPP = Instantiate(starsProjectilePrefab, card.transform, false);
        sPP.transform.position = card.StarLayout.position;
        
        // Only x and z of to are used, shifted by +2 and +1; the projectile keeps its starting
        // height.
        LeanTween.move(sPP, new Vector3(to.x + 2, sPP.transform.position.y, to.z + 1), duration).setOnComplete(() =>
        {
            Destroy(sPP);
        });
    }
    
    /// <summary>
    /// Shows one line, then calls itself with the next index once that bubble is removed. It stops
    /// when currentLine reaches Lines.Count, so an empty dialog shows nothing. The 2s delay starts
    /// alongside the 0.3s open, so each line is on screen about 2.3s.
    /// </summary>
    public void PlayDialog(CharacterDialogue dialog, int currentLine = 0)
    {
        if (dialog.Lines.Count <= currentLine)
        {
            return;
        }
        
        var line = dialog.Lines[currentLine];
        // The line's speaker card is looked up by its in-rift ID, and the bubble is placed
        // relative to it.
        var card = RiftScene.Instance.GetCardByInRiftID(line.CharacterInTheRiftID);

        // Parented to this component's own transform, not fxParent.
        var dialogUI = Instantiate(fightDialogUIPrefab, transform, false).GetComponent<FightDialogUI>();
        dialogUI.transform.localScale = Vector3.zero;
        LeanTween.scale(dialogUI.gameObject, Vector3.one, 0.3f).setEase(LeanTweenType.easeOutBack);

        dialogUI.SetDialog(line);
        // The bubble is centred on the card's screen point before the offset below is added.
        dialogUI.transform.position = RectTransformUtility.WorldToScreenPoint(Camera.main, card.transform.position);

        var mat = dialogUI.GetComponent<Image>().material;
        // Cards in the player's hand get the bubble up-left with both shader keywords disabled;
        // other cards get it down-right with _HORIZONTAL_ON and _VERTICAL_ON enabled.
        if (card.InPlayerHand)
        {
            dialogUI.transform.position += new Vector3(-75f, 75f, 0f);
            mat.DisableKeyword("_HORIZONTAL_ON");
            mat.DisableKeyword("_VERTICAL_ON");
        }
        else
        {
            dialogUI.transform.position += new Vector3(75f, -75f, 0f);
            mat.EnableKeyword("_HORIZONTAL_ON");
            mat.EnableKeyword("_VERTICAL_ON");
        }
        
        // The material is reassigned and marked dirty so the keyword changes are picked up when
        // the Image is redrawn.
        dialogUI.GetComponent<Image>().material = mat;
        dialogUI.GetComponent<Image>().SetMaterialDirty();


        LeanTween.delayedCall(2f, () =>
        {
            LeanTween.scale(dialogUI.gameObject, Vector3.zero, 0.3f).setEase(LeanTweenType.easeInBack).setOnComplete(() =>
            {
                Destroy(dialogUI.gameObject);
                // Advancing only after Destroy keeps just one bubble from a given dialog on screen
                // at a time.
                PlayDialog(dialog, currentLine + 1);
            });
        });
    }
}
