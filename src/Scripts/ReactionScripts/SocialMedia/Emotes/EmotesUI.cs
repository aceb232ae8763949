/*
 * Shows emote bubbles above a player and runs the picker of emote buttons, with a send cooldown
 * and a mute toggle. The bubble and the picker each animate through chains of LeanTween calls.
 * Tween IDs are kept so that pending chains can be cancelled when the object is disabled or
 * destroyed. The isAnimatingEmotesLayout and isEmoteOnCooldown flags stop picker animations from
 * overlapping.
 */
using UnityEngine;
using UnityEngine.UI;

public class EmotesUI : MonoBehaviour
{
    [SerializeField] private GameObject emoteBubble = null;
    [SerializeField] GameObject rotatingPillz = null;
    [SerializeField] private EmotePrefab emotePrefab = null;
    [SerializeField] private GameObject closeEmotesBtn = null;
    [SerializeField] private Transform emotesLayout = null;
    [SerializeField] private GameObject emoteButtonPrefab = null;
    [SerializeField] private Image emoteCooldownImg = null;
    [SerializeField] private Image mutedIconImg = null;

    /// <summary>
    /// Each ID is set to -1 once its chain has finished or been cancelled.
    /// </summary>
    private int emoteTweenID;
    private int emoteCooldownTweenID;

    private bool isEmoteOnCooldown = false;
    private bool isAnimatingEmotesLayout = false;
    private bool isMuted = false;

    protected void OnDisable()
    {
        // Only the bubble chain is cancelled on disable; the cooldown tween keeps running until
        // the object is destroyed.
        if (emoteTweenID != -1)
        {
            LeanTween.cancel(emoteTweenID);
            emoteTweenID = -1;
        }
    }

    protected void OnDestroy()
    {
        if (emoteCooldownTweenID != -1)
        {
            LeanTween.cancel(emoteCooldownTweenID);
            emoteCooldownTweenID = -1;
        }
    }

    public void ShowEmote(EmotesConfig.EMOTE emote, Player sender)
    {
        emoteBubble.SetActive(true);

        // PILLZ shows regardless of mute and has no timed hide, so it stays up until HideEmote is
        // called.
        if (emote == EmotesConfig.EMOTE.PILLZ)
        {
            emotePrefab.gameObject.SetActive(false);
            rotatingPillz.SetActive(true);
        } else
        {
            if (isMuted)
            {
                emoteBubble.SetActive(false);
                return;
            }

            rotatingPillz.SetActive(false);
            emotePrefab.gameObject.SetActive(true);

            emoteBubble.transform.localScale = Vector3.zero;
            // The chain scales in over 0.25s, plays the sound, waits 2s, scales out over 0.25s,
            // then hides. emoteTweenID is replaced at every stage so that OnDisable cancels
            // whichever stage is pending.
            emoteTweenID = LeanTween.scale(emoteBubble, Vector3.one, 0.25f).setEase(LeanTweenType.easeOutBack).setOnComplete(() =>
            {
                SoundMng.Instance.PlaySFX(EmotesConfig.GetEmoteSFXName(emote));
                emoteTweenID = LeanTween.delayedCall(2f, () =>
                {
                    emoteTweenID = LeanTween.scale(emoteBubble, Vector3.zero, 0.25f).setEase(LeanTweenType.easeInBack).setOnComplete(() =>
                    {
                        emoteTweenID = -1;
                        emotePrefab.gameObject.SetActive(false);
                        emoteBubble.SetActive(false);
                    }).uniqueId;
                }).uniqueId;
            }).uniqueId;
            // Runs right after the tween starts, so the content is set while the bubble is still
            // scaling in.
            emotePrefab.SetEmote(emote, sender.LevelNumber);
        }
        
    }

    public void HideEmote()
    {
        emotePrefab.gameObject.SetActive(false);
        rotatingPillz.SetActive(false);
        emoteBubble.SetActive(false);
    }

    public void OnEmotesLayout()
    {
        // The picker opens only for the local player's own battle side.
        if (BattleMng.Instance.CurrentBattle.Player.ID != PlayerMng.Instance.Player.ID)
            return;

        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);

        if (emotesLayout.gameObject.activeSelf)
            HideEmotesLayout();
        else
            ShowEmotesLayout();
    }

    public void ShowEmotesLayout()
    {
        // Ignored while any picker animation is running or the cooldown is active.
        if (isAnimatingEmotesLayout || isEmoteOnCooldown)
            return;

        isAnimatingEmotesLayout = true;
        // Buttons left from an earlier opening are destroyed at once rather than faded out.
        ClearEmotesLayout(true);

        closeEmotesBtn.SetActive(true);
        emotesLayout.gameObject.SetActive(true);
        emotesLayout.transform.localScale = Vector3.zero;
        LeanTween.scale(emotesLayout.gameObject, Vector3.one, 0.2f).setEase(LeanTweenType.easeOutBack).setOnComplete(() =>
        {
            // Spawns 26 buttons 0.02s apart, from 0.02s to 0.52s. emoteIndex is shared by all
            // callbacks rather than taken from i, so buttons get emotes 1 to 26 in the order the
            // calls fire, and the flag clears after the 26th.
            int emoteIndex = 1;
            int emotesCount = 26;

            for (int i = 1; i <= emotesCount; i++)
            {
                LeanTween.delayedCall(i * 0.02f, () =>
                {
                    GameObject t_EmoteBtn = Instantiate(emoteButtonPrefab, emotesLayout, false);
                    t_EmoteBtn.GetComponent<EmoteButtonPrefab>().SetEmote((EmotesConfig.EMOTE) emoteIndex);
                    t_EmoteBtn.transform.localScale = Vector3.zero;
                    LeanTween.scale(t_EmoteBtn.gameObject, Vector3.one, 0.2f).setEase(LeanTweenType.easeOutElastic);
                    emoteIndex++;

                    if (emoteIndex > emotesCount)
                        isAnimatingEmotesLayout = false;
                });
            }
        });
    }

    public void HideEmotesLayout()
    {
        if (isAnimatingEmotesLayout)
            return;

        isAnimatingEmotesLayout = true;
        closeEmotesBtn.SetActive(false);
        ClearEmotesLayout(false);
        // The 0.1s delay lets the buttons' 0.1s shrink finish before the layout itself scales
        // down.
        LeanTween.scale(emotesLayout.gameObject, Vector3.zero, 0.25f).setEase(LeanTweenType.easeInBack).setDelay(0.1f).setOnComplete(() =>
        {
            emotesLayout.gameObject.SetActive(false);
            isAnimatingEmotesLayout = false;
        });
    }

    private void ClearEmotesLayout(bool fast)
    {
        foreach (Transform t in emotesLayout)
        {
            if (fast)
                Destroy(t.gameObject);
            else
                LeanTween.scale(t.gameObject, Vector3.zero, 0.1f).setOnComplete(() =>
                {
                    Destroy(t.gameObject);
                });
        }
    }

    public void StartCooldown()
    {
        isEmoteOnCooldown = true;
        emoteCooldownImg.fillAmount = 1f;
        // The fill runs from 1 to 0 over 3s; the picker can open again only once it ends.
        emoteCooldownTweenID = LeanTween.value(emoteCooldownImg.gameObject, (float value) =>
        {
            emoteCooldownImg.fillAmount = value;
        }, 1f, 0f, 3f).setOnComplete(() =>
        {
            isEmoteOnCooldown = false;
            emoteCooldownTweenID = -1;
        }).uniqueId;
    }

    public void OnMute()
    {
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);

        // Muting affects only later non-PILLZ emotes and leaves a bubble that is already showing
        // as it is. The icon is optional.
        isMuted = !isMuted;

        if (mutedIconImg != null)
            mutedIconImg.gameObject.SetActive(isMuted);
    }
}
