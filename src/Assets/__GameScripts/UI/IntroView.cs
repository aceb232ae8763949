/*
 * Plays the startup sequence, a logo fade followed by a video, and runs a completion callback at
 * the end or on skip. The logo fades in over 1 second. After 1 second a delayed call starts the
 * video and fades the logo out (1 second delay, then 1 second). A second delayed call, timed to
 * the video's length, stops the video and invokes the callback. delayedTweenID tracks whichever
 * delayed call is still pending, so OnSkip can cancel it.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class IntroView : MonoBehaviour
{
    public static IntroView Instance = default;
    public IntroView()
    {
        Instance = this;
    }

    /// <summary>
    /// Stored so both the natural end and OnSkip invoke the same callback.
    /// </summary>
    private Action onIntroCompleteCb;

    [SerializeField]
    private Image introLogoImg = default;
    [SerializeField]
    private VideoPlayer introVideo = default;
    [SerializeField]
    private GameObject skipBtn = default;

    /// <summary>
    /// -1 means no delayed call is pending; otherwise it holds the uniqueId of the one that is.
    /// </summary>
    int delayedTweenID = -1;

    public void ShowIntro(Action onIntroComplete)
    {
        gameObject.SetActive(true);

        onIntroCompleteCb = onIntroComplete;

        introLogoImg.gameObject.SetActive(true);
        // Starts fully transparent so the following tween fades the logo in from invisible.
        introLogoImg.color = new Color(1, 1, 1, 0);
        LeanTween.alpha(introLogoImg.rectTransform, 1f, 1f);
        // The 1 second delay matches the fade-in length, so the video starts just as the logo is
        // fully visible. The logo's fade-out is delayed another second, so it runs from 2 to 3
        // seconds.
        delayedTweenID = LeanTween.delayedCall(1f, () =>
        {
            // Reset first because this call has fired and its id must no longer be cancelled.
            delayedTweenID = -1;
            LeanTween.alpha(introLogoImg.rectTransform, 0, 1f).setDelay(1f);
            introVideo.gameObject.SetActive(true);
            // The settings store volume as a percentage, so 80 becomes 0.8 for audio track 0.
            introVideo.SetDirectAudioVolume(0, SettingsMng.Instance.CurrentMusicVolumePercent / 100f);
            introVideo.Play();

            // The video's length in seconds is cast to float for LeanTween; the new id replaces
            // the one just cleared.
            delayedTweenID = LeanTween.delayedCall((float)introVideo.length, () =>
            {
                delayedTweenID = -1;
                introVideo.Stop();
                introVideo.gameObject.SetActive(false);
                onIntroCompleteCb?.Invoke();
            }).uniqueId;
        }).uniqueId;
        skipBtn.SetActive(true);
    }

    public void OnSkip()
    {
        skipBtn.SetActive(false);
        // Cancels only a delayed call that is still pending, whether that is the video start or
        // the video end.
        if (delayedTweenID >= 0)
        {
            LeanTween.cancel(delayedTweenID);
        }
        // Stops any alpha tween still running on the logo.
        LeanTween.cancel(introLogoImg.rectTransform);
        introVideo.Stop();
        introVideo.gameObject.SetActive(false);
        onIntroCompleteCb?.Invoke();
    }
}
