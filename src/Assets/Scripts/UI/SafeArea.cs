using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Fits every child named "Group-SafeArea" to Screen.safeArea through its anchors. Screen-change
/// tracking is static and shared by all instances.
/// </summary>
[RequireComponent(typeof(Canvas))]
public class SafeArea : MonoBehaviour
{
    #region Static Variables
    // The list of all the safe area helpers
    private static List<SafeArea> helpers = new List<SafeArea>();

    //Screen change events
    public static UnityEvent OnResolutionOrOrientationChanged = new UnityEvent();
    /// <summary>
    /// The snapshot is taken once for all instances, by the first one enabled.
    /// </summary>
    private static bool screenChangeVarsInitialized = false;
    private static ScreenOrientation lastOrientation = ScreenOrientation.LandscapeLeft;
    private static Vector2 lastResolution = Vector2.zero;
    private static Rect lastSafeArea = Rect.zero;
    #endregion
    #region Private variables
    /// <summary>
    /// The safe area canvas reference
    /// </summary>
    private Canvas canvas;
    /// <summary>
    /// The safe area transforms to apply the orientation on
    /// </summary>
    private List<RectTransform> safeAreaTransforms;
    #endregion
    #region MonoBehaviour lifecycle
    /// <summary>
    /// MonoBehaviour implementation.
    /// When this component is first created, set it up to listen
    /// for orientation changes.
    /// </summary>
    protected void OnEnable()
    {
        // Allow this instance to call ApplySafeArea
        if (!helpers.Contains(this))
        {
            // OnEnable runs on every re-enable, so the check keeps the list free of duplicates.
            helpers.Add(this);
        }

        // Store the reference to the parent canvas for calculations
        canvas = GetComponent<Canvas>();

        List<Transform> safeAreaGroups = new List<Transform>();
        // Inactive children are included, so groups that are hidden now are still fitted. Matching
        // is by exact name.
        foreach (Transform trans in transform.GetComponentsInChildren<Transform>(true))
        {
            if (trans.gameObject.name.Equals("Group-SafeArea"))
            {
                safeAreaGroups.Add(trans);
            }
        }

        // Rebuilt on each enable, so groups added while disabled are picked up.
        safeAreaTransforms = new List<RectTransform>();
        foreach (Transform trans in safeAreaGroups)
        {
            safeAreaTransforms.Add(trans.GetComponent<RectTransform>());
        }

        // Take an initial snapshot so we can tell later if something has changed
        // (Some devices apply an incorrect safe area when the screen orientation
        // changes first)
        if (!screenChangeVarsInitialized)
        {
            lastOrientation = Screen.orientation;
            lastResolution.x = Screen.width;
            lastResolution.y = Screen.height;
            lastSafeArea = Screen.safeArea;
            screenChangeVarsInitialized = true;
        }

        // Will apply the correct safe area to the root element
        ApplySafeArea();
    }

    /// <summary>
    /// MonoBehaviour implementation.
    /// Every frame, check the phone's orientation and apply the safe area
    /// if it has changed.
    /// 
    /// NOTE: It would be preferable not to have this polling, however there doesn't
    /// seem to be callbacks that exist for this, and for runtime changes it seems
    /// to be the only way
    /// </summary>
    protected void Update()
    {

        // If you're wondering WHY we're doing this check on an instance then you've
        // spotted the assumption that only one SafeArea is used per screen (because
        // a screen can only be in one orientation/have one safe area at a time)
        if (helpers[0] != this)
        {
            // Only the first registered instance polls. When it is disabled, the next one in the
            // list takes over.
            return;
        }

        // Check for an status change and fire the events if so (ignoring editor status)
        if (Application.isMobilePlatform)
        {
            if (Screen.orientation != lastOrientation)
            {
                OrientationChanged();
            }
        }

        // Only a safe area change re-applies anchors, to every helper. Resolution and orientation
        // changes only raise the event.
        if (Screen.safeArea != lastSafeArea)
        {
            SafeAreaChanged();
        }

        if ((Screen.width != lastResolution.x) || Screen.height != lastResolution.y)
        {
            ResolutionChanged();
        }
    }

    /// <summary>
    /// This method applys the safe area of the device to the RootSafeArea
    /// RectTransform (canvas area)
    /// </summary>
    private void ApplySafeArea()
    {
        // No matching groups, so there is nothing to fit.
        if (safeAreaTransforms.Count <= 0)
        {
            return;
        }

        // Example: a 1080x2400 screen with a safe area from y 100, height 2200. This gives
        // anchorMin.y = 100/2400 ≈ 0.04 and anchorMax.y = 2300/2400 ≈ 0.96.
        Rect r = Screen.safeArea;
        Vector2 anchorMin = r.position;
        Vector2 anchorMax = r.position + r.size;

        // Do anchor division before turning into viewport space (due to a bug with scaling)
        anchorMin.x /= canvas.pixelRect.width;
        // Dividing by the canvas pixel size assumes the canvas covers the whole screen.
        anchorMin.y /= canvas.pixelRect.height;
        anchorMax.x /= canvas.pixelRect.width;
        anchorMax.y /= canvas.pixelRect.height;

        // Apply values
        foreach (RectTransform trans in safeAreaTransforms)
        {
            trans.anchorMin = anchorMin;
            trans.anchorMax = anchorMax;
        }
    }

    /// <summary>
    /// MonoBehaviour implementation.
    /// When this component is destroyed, this instance no longer responds
    /// to orientation changes.
    /// </summary>
    protected void OnDestroy()
    {
        // OnDisable has usually removed it already. The check only skips a redundant Remove.
        if (helpers != null && helpers.Contains(this))
        {
            helpers.Remove(this);
        }
    }

    /// <summary>
    /// MonoBehaviour implementation.
    /// When this component is disabled, this instance stops responding
    /// to orientation changes until it is enabled again.
    /// </summary>
    protected void OnDisable()
    {
        // List.Remove on an absent item just returns false, so this is harmless after OnDestroy.
        helpers.Remove(this);
    }
    #endregion
    #region Screen change notifiers
    /// <summary>
    /// Handles the orientation change.
    /// </summary>
    private static void OrientationChanged()
    {
        // Updating the resolution here means the resolution check later in the same Update does
        // not raise the event a second time.
        lastOrientation = Screen.orientation;
        lastResolution.x = Screen.width;
        lastResolution.y = Screen.height;
        OnResolutionOrOrientationChanged.Invoke();
    }

    /// <summary>
    /// Handles the resolution change.
    /// </summary>
    private static void ResolutionChanged()
    {
        lastResolution.x = Screen.width;
        lastResolution.y = Screen.height;
        OnResolutionOrOrientationChanged.Invoke();
    }

    /// <summary>
    /// Handles the safe area change.
    /// </summary>
    private static void SafeAreaChanged()
    {
        // Snapshot first, so the change is handled only once even if applying takes time.
        lastSafeArea = Screen.safeArea;
        for (int i = 0; i < helpers.Count; i++)
        {
            helpers[i].ApplySafeArea();
        }
    }
    #endregion
}
