/*
 * List popup that builds one ModalItem per string, marks the one equal to currentValue, and moves
 * the selected look to whichever item the pointer enters. Clicking an item hides the popup,
 * destroying all items, and then passes the chosen text to the callback given to Show.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class ModalPopup : MonoBehaviour
{
    [SerializeField] private Transform contentRoot;
    [SerializeField] private GameObject modalItemPrefab;

    private Action<string> onValidateCallback;

    public void Show(List<string> content, string currentValue, Action<string> onValidate)
    {
        onValidateCallback = onValidate;

        foreach(string str in content)
        {
            ModalItem item = Instantiate(modalItemPrefab, contentRoot).GetComponent<ModalItem>();
            if (item != null)
            {
                item.Set(str, str == currentValue);

                item.OnSelect += Validate;
                item.OnHighlight += Highlight;
            }
        }

        gameObject.SetActive(true);
    }

    public void Hide()
    {
        foreach(Transform child in contentRoot)
        {
            Destroy(child.gameObject);
        }
        gameObject.SetActive(false);
    }

    private void Highlight(string s)
    {
        foreach(Transform child in contentRoot)
        {
            ModalItem item = child.GetComponent<ModalItem>();
            if (item != null)
            {
                // Matching is by text, so duplicate strings light up together.
                item.SetSelected(item.Value == s);
            }
        }
    }

    private void Validate(string s)
    {
        // Hiding first clears the items before the caller reacts to the choice.
        Hide();

        if (onValidateCallback != null)
        {
            onValidateCallback.Invoke(s);
        }
    }
}
