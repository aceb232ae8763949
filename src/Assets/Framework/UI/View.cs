/*
 * Base for UI views that run a staged coroutine each time the object is enabled: PreInitialize,
 * then the enable animations only when the menu-animation setting is on, then
 * PostInitializeWithAnimationsDone. Each stage defaults to waiting one frame.
 */
using System.Collections;

using UnityEngine;

public abstract class View : MonoBehaviour
{
    [Header("Animations parameters")]
    [SerializeField] protected float animationSpeed = 1f;
    protected bool enableAnimations = true;

    protected void OnEnable()
    {
        // The setting is read on every enable, so a change takes effect the next time the view
        // opens.
        enableAnimations = SettingsMng.Instance.CurrentEnableMenuAnimations;
        StartCoroutine(OnEnableCoroutine());
    }

    IEnumerator OnEnableCoroutine()
    {
        yield return PreInitialize();
        if (enableAnimations)
        {
            yield return PlayOnEnableAnimations();
        }
        yield return PostInitializeWithAnimationsDone();
    }

    protected virtual IEnumerator PreInitialize()
    {
        yield return null;
    }

    protected virtual IEnumerator PlayOnEnableAnimations()
    {
        yield return null;
    }

    protected virtual IEnumerator PostInitializeWithAnimationsDone()
    {
        yield return null;
    }
}
