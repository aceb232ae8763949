/*
 * Cycles an Image's sprite through frames, waiting the frameDelays entry at the same index before
 * showing each frame. The loop runs on the coroutine manager from enable to disable, and
 * frameDelays must have at least as many entries as frames.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// This script is used to simulate the behaviour of the Android AnimationDrawable class
public class PngGif : MonoBehaviour
{
    [SerializeField] private List<Sprite> frames;
    [SerializeField] private List<float> frameDelays;

    private Image img;

    private Coroutine animateCr;

    private void OnEnable()
    {
        img = GetComponent<Image>();
        if (img != null)
        {
            Coroutines.SecureStart(Animate(), ref animateCr);
        }
    }

    private void OnDisable()
    {
        Coroutines.SecureStop(ref animateCr);
    }

    private IEnumerator Animate()
    {
        if (frames == null || frames.Count == 0) yield break;

        // The active state is checked only between full passes over the frames.
        while (gameObject.activeInHierarchy)
        {
            int i = 0;
            foreach (Sprite frame in frames)
            {
                yield return new WaitForSeconds(frameDelays[i]);
                
                img.sprite = frame;
                
                i++;
            }
        }
    }
}
