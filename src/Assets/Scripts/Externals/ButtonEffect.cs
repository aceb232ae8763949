/*
 * Gives pressed feedback: pointer down shrinks the object to 90% of baseScale in 0.1 seconds, and
 * releasing or leaving restores baseScale at the same speed.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ButtonEffect : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    #region Variables
    [SerializeField] private Vector3 baseScale = Vector3.one;
    #endregion

    #region Public
    public void OnPointerDown(PointerEventData eventData)
    {
        LeanTween.scale(gameObject, baseScale * 0.9f, 0.1f);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        LeanTween.scale(gameObject, baseScale, 0.1f);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        LeanTween.scale(gameObject, baseScale, 0.1f);
    }
    #endregion
}
