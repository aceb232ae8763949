/*
 * Routes pointer input from a UI element to the 3D collider under the mouse, found by a physics
 * raycast through the camera, and forwards it by SendMessage. Only colliders tagged Clickable or
 * LongClickable count for hover and OnClick; these can be narrowed further to the Rewards or
 * InfoCard layer, or to this object's layer. While the pointer is over this element and hovering
 * is allowed, Update sends OnHover to each newly hit object and OnUnhover to the previous one.
 * OnClick, OnLongClick and DuringLongTouch each raycast once per call.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class ClickOn3DScene : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    #region Properties
    /// <summary>
    /// Setting this false also clears the hover state, so the next Update unhovers the last object.
    /// </summary>
    public bool CanHover
    {
        get
        {
            return canHover;
        }
        set
        {
            canHover = value;
            if (!canHover)
            {
                isHovering = false;
            }
        }
    }
    #endregion

    #region Variables
    [SerializeField] private Camera camera = null;
    [SerializeField] private bool canHover = false;
    [SerializeField] private bool onlyRewardCard = false;
    [SerializeField] private bool onlyInfoCard = false;
    [SerializeField] private bool onlySameLayer = false;

    /// <summary>
    /// True between pointer enter and exit on this element, and set only when canHover allows it.
    /// </summary>
    private bool isHovering = false;
    /// <summary>
    /// The object last sent OnHover, kept so it can be sent OnUnhover when the hit changes or
    /// hovering ends.
    /// </summary>
    private GameObject lastHoveringObject = null;
    #endregion

    #region Built-In
    protected void OnEnable()
    {
        if (camera == null)
            camera = Camera.main;
    }

    protected void Update()
    {
        if (isHovering)
        {
            Ray ray = camera.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit))
            {
                if ((hit.collider.tag == "Clickable" || hit.collider.tag == "LongClickable")
                    && (!onlyRewardCard || hit.collider.gameObject.layer == LayerMask.NameToLayer("Rewards"))
                    && (!onlyInfoCard || hit.collider.gameObject.layer == LayerMask.NameToLayer("InfoCard"))
                    )
                {
                    // This layer check returns before unhovering, so the previous object stays
                    // hovered while a matching collider on another layer is under the pointer.
                    if (onlySameLayer && gameObject.layer != hit.collider.gameObject.layer)
                        return;
                    // If the hit is the same object as last frame, nothing is resent, so OnHover
                    // fires once per entry rather than every frame.
                    if (null != lastHoveringObject && lastHoveringObject.GetInstanceID() == hit.collider.gameObject.GetInstanceID())
                        return;

                    if (null != lastHoveringObject)
                        lastHoveringObject.SendMessage("OnUnhover", null, SendMessageOptions.DontRequireReceiver);

                    lastHoveringObject = hit.collider.gameObject;
                    if (null != lastHoveringObject)
                        lastHoveringObject.SendMessage("OnHover", camera, SendMessageOptions.DontRequireReceiver);
                }
                else
                {
                    if (null != lastHoveringObject)
                        lastHoveringObject.SendMessage("OnUnhover", null, SendMessageOptions.DontRequireReceiver);
                    lastHoveringObject = null;
                }
            }
            else
            {
                if (null != lastHoveringObject)
                    lastHoveringObject.SendMessage("OnUnhover", null, SendMessageOptions.DontRequireReceiver);
                lastHoveringObject = null;
            }
        }
        else
        {
            // Hovering has stopped: unhover the remembered object and forget it.
            if (null != lastHoveringObject)
                lastHoveringObject.SendMessage("OnUnhover", null, SendMessageOptions.DontRequireReceiver);
            lastHoveringObject = null;
        }
    }
    #endregion

    #region Public
    public void OnClick()
    {
        Ray ray = camera.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit))
        {
            // Unlike Update, this layer check runs before the tag filter, and a mismatch also
            // skips hiding the info card.
            if (onlySameLayer && gameObject.layer != hit.collider.gameObject.layer)
                return;

            if (
                (hit.collider.tag == "Clickable" || hit.collider.tag == "LongClickable")
                && (!onlyRewardCard || hit.collider.gameObject.layer == LayerMask.NameToLayer("Rewards"))
                && (!onlyInfoCard || hit.collider.gameObject.layer == LayerMask.NameToLayer("InfoCard"))
                )
            {
                hit.collider.gameObject.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
            }
            else
            {
                // A click that misses every allowed card closes the info card view.
                if (onlyInfoCard)
                {
                    InfoCardView.Instance.Hide();
                }
            }
        }
        else
        {
            if (onlyInfoCard)
            {
                InfoCardView.Instance.Hide();
            }
        }
    }

	public void OnLongClick()
	{
		Ray ray = camera.ScreenPointToRay(Input.mousePosition);
		RaycastHit hit;
		if (Physics.Raycast(ray, out hit))
		{
			if (onlySameLayer && gameObject.layer != hit.collider.gameObject.layer)
				return;
			// Long clicks ignore the Rewards and InfoCard filters, and a plain Clickable still
			// receives OnClick.
			if (hit.collider.tag == "Clickable")
			{
				hit.collider.gameObject.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
			}
			else if (hit.collider.tag == "LongClickable")
			{
				hit.collider.gameObject.SendMessage("OnLongClick", null, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

    public void DuringLongTouch(float duration)
    {
        Ray ray = camera.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit))
        {
			if (onlySameLayer && gameObject.layer != hit.collider.gameObject.layer)
				return;
			if (hit.collider.tag == "LongClickable")
            {
                // Passes the current hold duration to the LongClickable target on each call.
                hit.collider.gameObject.SendMessage("DuringLongClick", duration, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!canHover)
            return;

        // Entering starts hover tracking only when canHover is on; exiting always stops it.
        isHovering = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isHovering = false;
    }
    #endregion
}
