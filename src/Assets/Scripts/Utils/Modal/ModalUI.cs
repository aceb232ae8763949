/*
 * Selectable that stores option strings and shows the current one in its caption. A click opens
 * the shared ModalPopup with the options and the current text; the chosen text comes back through
 * OnValueChangedCallback, which updates CurrentIndex and raises OnValueChanged with the index.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using UnityEngine.EventSystems;

public class ModalUI : Selectable, IPointerClickHandler
{
    [SerializeField] private TextMeshProUGUI captionTxt;

    public OnValueChangedEvent OnValueChanged;

    List<string> options = new List<string>();
    private int currentIndex;

    public int CurrentIndex
    {
        get
        {
            return currentIndex;
        }
        set
        {
            currentIndex = value;
            // Out-of-range indexes are stored but leave the caption as it was.
            if (currentIndex >= 0 && currentIndex < options.Count)
            {
                captionTxt.text = options[currentIndex];
            }
        }
    }
    public void AddOption(string option)
    {
        options.Add(option);
    }

    public void AddOptions(List<string> content)
    {
        options.AddRange(content);
    }

    public void ClearOptions()
    {
        // Neither the index nor the caption is reset here.
        options.Clear();
    }

    private void OnValueChangedCallback(string s)
    {
        int index = -1;
        for (int i = 0; i < options.Count; i++)
        {
            // The first equal entry wins, so with duplicates the lower index is reported; text
            // that is not in the list changes nothing.
            if (options[i] == s)
            {
                index = i;
                break;
            }
        }

        if (index != -1)
        {
            CurrentIndex = index;

            if (OnValueChanged != null)
            {
                OnValueChanged.Invoke(index);
            }
        }
    }

    private string GetOptionAtIndex(int index)
    {
        // An invalid index yields an empty string as the current value.
        return index >= 0 && index < options.Count ? options[index] : string.Empty;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        PopupsMng.Instance
        .GetModalPopup()
        .Show(options, GetOptionAtIndex(CurrentIndex), OnValueChangedCallback);
    }

   
}

/// <summary>
/// A serializable UnityEvent&lt;int&gt;, so listeners for the chosen index can be set in the
/// Inspector.
/// </summary>
[Serializable]
public class OnValueChangedEvent : UnityEvent<int> { }
