/*
 * Drives one cell of the gamble slot machine view. SetSlot stores the SlotInMachine and picks a
 * sprite for its ID; the other methods then play LeanTween animations on that cell. IDs 0 to 12
 * use the plain or blurred icon arrays, while ID 13 cuts one square out of a nudge strip texture
 * and may show a multiplier label. CheckWild and ShowWinningAnim read the stored slot, so SetSlot
 * must run before them.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SlotInMachinePrefab : MonoBehaviour
{
    [Header("Icons")]
    [SerializeField] private Sprite[] iconsSprites;
    [SerializeField] private Sprite[] blurredIconsSprites;
    [SerializeField] private Sprite[] nudgesSprites;

    [Header("Elements")]
    [SerializeField] private Image iconImg;
    [SerializeField] private Image winningSymbolImg;
    [SerializeField] private TextMeshProUGUI multiplierText;

    [Header("FXs")]
    [SerializeField] private GameObject specialFX;

    private SlotInMachine slot;

    public SlotInMachine Slot { get => slot; }

    public void SetSlot(SlotInMachine s, int position, int nudgeRandom = 0, bool blurred = false)
    {
        slot = s;

        multiplierText.gameObject.SetActive(false);

        // IDs outside 0 to 13 return here with the label hidden, but the previous sprite and
        // offsets stay in place.
        if (slot.ID < 0 || slot.ID > 13)
            return;

        if (slot.ID == 13)
        {
            // ID 13 = nudges
            // We need to take the right nudge multiplier sprite
            Texture2D sourceTexture = nudgesSprites[nudgeRandom].texture;
            int textureWidth = sourceTexture.width;

            // A Sprite.Create rect starts at the texture's bottom-left corner, so position counts
            // square cells from the top of a four-cell vertical strip. For a width of 128 and
            // position 0, y = 128 * 3 = 384, which is the top square; position 3 gives y = 0, the
            // bottom square.
            Sprite nudgeSprite = Sprite.Create(sourceTexture,
                                        new Rect(0, textureWidth * (4 - 1 - position), textureWidth, textureWidth),
                                        new Vector2(0.5f, 0.5f), 100.0f);

            iconImg.sprite = nudgeSprite;

            // Nudge sprites reach 5 units past their parent on every side. The else branch sets
            // the offsets back to zero, which matters when a cell is reused for another ID.
            iconImg.GetComponent<RectTransform>().offsetMax = new Vector2(5, 5);
            iconImg.GetComponent<RectTransform>().offsetMin = new Vector2(-5, -5);

            // Only the first and last cells of the strip get the multiplier label, which starts
            // here at x1 and is changed later through ShowMultiplier.
            if (position == 0 || position == 3)
            {
                multiplierText.gameObject.SetActive(true);
                multiplierText.text = "<size=36>x</size>" + 1;
            }
        }
        else
        {
            // Display the respective element sprite
            iconImg.sprite = blurred ? blurredIconsSprites[slot.ID] : iconsSprites[slot.ID];

            iconImg.GetComponent<RectTransform>().offsetMax = new Vector2(0, 0);
            iconImg.GetComponent<RectTransform>().offsetMin = new Vector2(0, 0);
        }
    }

    // This methods lets the affinity appear if it's a wild
    public bool CheckWild()
    {
        if (slot.ID != 13 && slot.Type.Equals("wild"))
        {
            // Returns true at once, while the shrink, the swap to the first icon and the regrow
            // run over about 0.2 seconds.
            LeanTween.scale(iconImg.gameObject, Vector3.zero, 0.1f).setOnComplete(() =>
            {
                iconImg.sprite = iconsSprites[0];
                LeanTween.scale(iconImg.gameObject, Vector3.one, 0.1f);
            });

            return true;
        }

        return false;
    }

    public void ShowWinningAnim()
    {
        if (slot.ID != 13)
        {
            LeanTween.rotateLocal(iconImg.gameObject, new Vector3(0, 0, -30), 0.5f).setEase(LeanTweenType.easeOutExpo).setOnComplete(() =>
            {
                LeanTween.rotateLocal(iconImg.gameObject, Vector3.zero, 0.5f).setEase(LeanTweenType.easeInExpo);
            });

            LeanTween.scale(iconImg.gameObject, Vector3.one * 1.33f, 0.5f).setEase(LeanTweenType.easeOutExpo).setOnComplete(() =>
            {
                LeanTween.scale(iconImg.gameObject, Vector3.one * 1, 0.5f).setEase(LeanTweenType.easeInExpo);
            });
        }

        // The winning symbol shows for one second for every ID, including nudges, which skip the
        // tilt and scale.
        winningSymbolImg.gameObject.SetActive(true);

        LeanTween.delayedCall(1, () =>
        {
            winningSymbolImg.gameObject.SetActive(false);
        });
    }

    public void ShowSpecialFX()
    {
        SoundMng.Instance.PlaySFX("rift_perk_hp_up", 1.0f);

        // The effect object is turned on for 1.5 seconds, with a sound played at full volume.
        specialFX.SetActive(true);

        LeanTween.delayedCall(1.5f, () =>
        {
            specialFX.SetActive(false);
        });
    }

    public void ShowMultiplier(int displayedMultiplier)
    {
        multiplierText.text = "<size=36>x</size>" + displayedMultiplier;

        // The label pulses to 1.4 times its size and back, over about 0.2 seconds in all.
        LeanTween.scale(multiplierText.gameObject, Vector3.one * 1.4f, 0.1f).setEase(LeanTweenType.easeInOutQuad).setOnComplete(() =>
        {
            LeanTween.scale(multiplierText.gameObject, Vector3.one, 0.1f).setEase(LeanTweenType.easeInOutQuad);
        });
    }
}
