/*
 * Lifts and tilts an object while it is hovered. OnHover and OnUnhover are called from outside,
 * fire the inspector events and tween local Z between -2 and 0. Update tilts the object toward the
 * mouse with a strength that ramps up each frame, and the two setters switch lifting or tilting
 * mid-hover.
 */
using UnityEngine;

public class LevitateOnHover : MonoBehaviour
{
    /// <summary>
    /// Upper bound for the tilt factor; from 0 in steps of 0.0025, the default 0.05 is reached in
    /// about 20 frames.
    /// </summary>
    public float magnitude = 0.05f;

    [SerializeField] private UnityEngine.Events.UnityEvent onHoverEvent;
    [SerializeField] private UnityEngine.Events.UnityEvent onUnhoverEvent;
    private bool isHovering;
    private bool shouldMoveWhenHovering = true;
    private bool shouldRotateWhenHovering = true;

    /// <summary>
    /// LeanTween id of the running Z tween, or -1 once its completion callback or a cancel has
    /// cleared it.
    /// </summary>
    private int moveTweenID;
    private float currentMagnitude;
    private bool isCurrentlyUnhovering;
    private Camera camera;
    private Vector3 newRot;

    protected void OnEnable()
    {

    }

    protected void Update()
    {
        if (isHovering && shouldRotateWhenHovering)
        {
            if (currentMagnitude < magnitude)
                currentMagnitude += 0.0025f;

            if (camera == null)
                camera = Camera.main;

            // The mouse's screen offset from the object drives the tilt; 100 px right at factor
            // 0.05 gives a Y rotation of -5 degrees, and each angle is clamped to ±10.
            Vector2 position = Input.mousePosition - camera.WorldToScreenPoint(transform.position);
            newRot = new Vector3(Mathf.Clamp(position.y * currentMagnitude, -10, 10), Mathf.Clamp(-position.x * currentMagnitude, -10, 10), 0);
            transform.localRotation = Quaternion.Euler(newRot);
        }
    }

    public void OnHover(Camera cam = null)
    {
        if (!enabled)
            return;

        if (isCurrentlyUnhovering)
            return;

        // A null cam is allowed, since Update falls back to Camera.main.
        this.camera = cam;
        onHoverEvent.Invoke();
        isHovering = true;

        // A tracked lift or drop tween is cancelled first so the new one does not compete with it.
        if (moveTweenID != -1)
        {
            LeanTween.cancel(moveTweenID);
            moveTweenID = -1;
        }

        if (shouldMoveWhenHovering)
        {
            moveTweenID = LeanTween.moveLocalZ(gameObject, -2f, 0.1f).setOnComplete(() => {
                moveTweenID = -1;
            }).uniqueId;
        }

    }
    public void OnUnhover()
    {
        if (!enabled)
            return;

        onUnhoverEvent.Invoke();
        isHovering = false;

        if (moveTweenID != -1)
        {
            LeanTween.cancel(moveTweenID);
            moveTweenID = -1;
        }

        if (shouldMoveWhenHovering)
        {
            moveTweenID = LeanTween.moveLocalZ(gameObject, 0f, 0.1f).setOnComplete(() => {
                moveTweenID = -1;
            }).uniqueId;
        }

        // Rotation is reset and the ramp zeroed so the next hover starts flat and eases in again.
        if (shouldRotateWhenHovering)
            transform.localRotation = Quaternion.identity;

        currentMagnitude = 0;
    }

    public void SetShouldMoveWhenHovering(bool move, bool ignoreMoveZ = false)
    {
        shouldMoveWhenHovering = move;
        // ignoreMoveZ only stops the tracked tween and leaves Z wherever it is.
        if (ignoreMoveZ)
        {
            if (moveTweenID != -1)
            {
                LeanTween.cancel(moveTweenID);
                moveTweenID = -1;
            }
        }
        else
        {
            if (shouldMoveWhenHovering && isHovering)
            {
                if (moveTweenID != -1)
                {
                    LeanTween.cancel(moveTweenID);
                    moveTweenID = -1;
                }

                moveTweenID = LeanTween.moveLocalZ(gameObject, -2f, 0.1f).setOnComplete(() => {
                    moveTweenID = -1;
                }).uniqueId;
            }
            else if (!shouldMoveWhenHovering)
            {
                // A zero-time tween snaps Z back to 0; its id is not stored.
                LeanTween.moveLocalZ(gameObject, 0, 0);
            }
        }
    }

    public void SetShouldRotateWhenHovering(bool levitate, bool ignoreRotate = false)
    {
        shouldRotateWhenHovering = levitate;
        // Turning tilt off always zeroes the ramp; ignoreRotate keeps the current rotation instead
        // of resetting it.
        if (!shouldRotateWhenHovering)
        {
            if (!ignoreRotate)
                transform.localRotation = Quaternion.identity;

            currentMagnitude = 0;
        }
    }
}
