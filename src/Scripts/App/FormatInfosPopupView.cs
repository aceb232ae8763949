/*
 * Shows a deck format's name and one text row per criterion. Show stores the format and rebuilds
 * the rows, so the format passed in must not be null.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FormatInfosPopupView : MonoBehaviour
{
    #region Contents
    [SerializeField]
    TextMeshProUGUI formatNameText = null;
    [SerializeField]
    Transform criteriasLayout = null;
    [SerializeField]
    GameObject criteriaPrefab = null;
    #endregion

    #region Designer parameters
    DeckFormat deckFormat = null;
    #endregion

    #region Behaviour
    public void Show(DeckFormat df)
    {
        gameObject.SetActive(true);
        deckFormat = df;
        Refresh();
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    #endregion


    #region Utils
    void Refresh()
    {
        formatNameText.text = deckFormat.Name;

        // Old rows are destroyed before new ones are added, so reopening with another format does
        // not stack rows.
        ClearCriterias();
        foreach (var criteria in deckFormat.Criterias)
        {
            // Each row is parented under the layout without keeping its world position, so the
            // layout places it.
            GameObject go = Instantiate(criteriaPrefab, criteriasLayout, false);
            go.GetComponent<TextMeshProUGUI>().text = criteria.Description;

        }
    }

    void ClearCriterias()
    {
        foreach (Transform t in criteriasLayout)
        {
            Destroy(t.gameObject);
        }
    }
    #endregion

    #region Helpers

    #endregion
}
