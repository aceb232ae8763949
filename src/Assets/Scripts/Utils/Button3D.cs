/*
 * Forwards a public OnClick call to the onClick UnityEvent set in the Inspector, skipping it when
 * unassigned.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class Button3D : MonoBehaviour
{
    [SerializeField] private UnityEvent onClick;

    public void OnClick()
    {
        if (onClick != null)
        {
            onClick.Invoke();
        }
    }
}
