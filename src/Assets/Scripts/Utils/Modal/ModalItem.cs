/*
 * One row of a ModalPopup list: it shows a text, toggles its selected effects, and reports clicks
 * through OnSelect and pointer hover through OnHighlight, passing its current text.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;
using UnityEngine.EventSystems;

public class ModalItem : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler
{
    [SerializeField] private TextMeshProUGUI itemTxt;
    [SerializeField] private GameObject[] selectedEffects;

    public Action<string> OnSelect;
    public Action<string> OnHighlight;

    public string Value
    {
        get
        {
            // The displayed text doubles as the item's value, which ModalPopup matches to decide
            // which items look selected.
            return itemTxt.text;
        }
    }

    public void Set(string text, bool selected = false)
    {
        itemTxt.text = text;

        SetSelected(selected);
    }

    public void SetSelected(bool enable)
    {
        foreach(GameObject selected in selectedEffects)
        {
            selected.SetActive(enable);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (OnSelect != null)
        {
            OnSelect.Invoke(itemTxt.text);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        OnHighlight(itemTxt.text);
    }
}
