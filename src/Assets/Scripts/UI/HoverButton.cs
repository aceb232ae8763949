using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// General script indicating when the mouse is hovering the object or not.
/// </summary>
public class HoverButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {

    /// <summary>
    /// The Unity Event to call when the mouse enters this button.
    /// </summary>
    [SerializeField]
    private UnityEvent onHover;

    /// <summary>
    /// The Unity Event to call when the mouse exits this button.
    /// </summary>
    [SerializeField]
    private UnityEvent onUnhover;

    /// <summary>
    /// Called when the mouse enters this gameobject.
    /// </summary>
    /// <param name="eventData">Event data.</param>
    public void OnPointerEnter(PointerEventData eventData) {
        // An unassigned event is skipped.
        if (onHover != null) {
            onHover.Invoke();
        }
    }

    /// <summary>
    /// Called when the mouse exits this gameobject.
    /// </summary>
    /// <param name="eventData">Event data.</param>
    public void OnPointerExit(PointerEventData eventData) {
        if (onUnhover != null) {
            onUnhover.Invoke();
        }
    }

    /// <summary>
    /// Called when the object is destroyed or deactivated.
    /// </summary>
    public void OnDisable() {
        // Disabling fires onUnhover, even if the pointer never entered, so hover visuals do not
        // persist while hidden.
        if(onUnhover != null) {
            onUnhover.Invoke();
        }
    }
}
