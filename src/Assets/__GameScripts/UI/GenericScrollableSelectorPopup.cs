/*
 * Popup that lists labelled icons as selectable items and reports the chosen position to a
 * caller-supplied callback. ShowOptions stores the callback, clears old items and creates one item
 * per dictionary entry. Each item gets its position in enumeration order as its index. When an
 * item reports a pick, OnOptionSelected forwards that index and closes the popup.
 */
using System.Collections.Generic;
using System;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

using Random = UnityEngine.Random;
using static UnityEngine.Analytics.Analytics;

public class GenericScrollableSelectorPopup : MonoBehaviour
{
    public static GenericScrollableSelectorPopup Instance = default;
    public GenericScrollableSelectorPopup()
    {
        Instance = this;
    }

    [SerializeField]
    private MotionPopup motionPopup = default;
    [SerializeField]
    private Transform layout = default;
    [SerializeField]
    private GameObject selectorItemPrefab = default;

    /// <summary>
    /// Replaced on every ShowOptions call, so only the callback from the latest call receives
    /// picks.
    /// </summary>
    private Action<int> onOptionSelected;

    public void ShowOptions(Dictionary<string, Sprite> options, int currentSelected, Action<int> onSelect)
    {
        onOptionSelected = onSelect;
        ClearLayout();
        motionPopup.Show();

        // Indices follow the dictionary's enumeration order. For example, with currentSelected 1,
        // the second pair enumerated is drawn as selected, and picking the first pair reports 0.
        int index = 0;
        foreach (var option in options)
        {
            GameObject itemPrefab = Instantiate(selectorItemPrefab, layout, false);
            itemPrefab.GetComponent<SelectorItemPrefab>().Refresh(index, OnOptionSelected, option.Value, option.Key, currentSelected == index);
            index++;
        }
    }

    /// <summary>
    /// Clearing when disabled leaves no stale items behind for the next opening.
    /// </summary>
    protected void OnDisable()
    {
        ClearLayout();
    }

    public void Hide()
    {
        motionPopup.Hide();
    }

    private void OnOptionSelected(int o)
    {
        // The caller is notified before the popup starts hiding; a null callback is skipped and
        // the popup still closes.
        onOptionSelected?.Invoke(o);
        motionPopup.Hide();
    }

    private void ClearLayout()
    {
        foreach (Transform child in layout)
        {
            Destroy(child.gameObject);
        }
    }
}
