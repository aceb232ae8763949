using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// Script which enable some gameObjects when the mouse is hovering its geometry.
/// </summary>
public class EnableOnHover : MonoBehaviour, IPointerEnterHandler,  IPointerExitHandler {

    [SerializeField]
    private GameObject[] toEnableWhenHovering;

    [SerializeField]
    private GameObject[] toDisableWhenHovering;

    [SerializeField]
    private RectTransform layoutToRebuild;

    /// <summary>
    /// Hiding or showing labels according to the hover event.
    /// </summary>
    public void OnPointerEnter(PointerEventData data) {

        // A null array is skipped. Null entries inside an array are not.
        if (toEnableWhenHovering != null) {
            foreach (GameObject go in toEnableWhenHovering) {
                go.SetActive(true);
            }
        }

        if (toDisableWhenHovering != null) {
            foreach (GameObject go in toDisableWhenHovering) {
                go.SetActive(false);
            }
        }

        if (layoutToRebuild != null) {
            // The rebuild is forced so the layout matches the new visibility in the same frame,
            // not the next one.
            LayoutRebuilder.ForceRebuildLayoutImmediate(layoutToRebuild);
        }
    }

    /// <summary>
    /// Hiding or showing labels according to the hover event.
    /// </summary>
    public void OnPointerExit(PointerEventData data) {

        // Exit exactly mirrors enter, so each object's state depends only on the last pointer
        // event.
        if (toEnableWhenHovering != null) {
            foreach (GameObject go in toEnableWhenHovering) {
                go.SetActive(false);
            }
        }

        if (toDisableWhenHovering != null) {
            foreach (GameObject go in toDisableWhenHovering) {
                go.SetActive(true);
            }
        }

        if (layoutToRebuild != null) {
            LayoutRebuilder.ForceRebuildLayoutImmediate(layoutToRebuild);
        }
    }
}
