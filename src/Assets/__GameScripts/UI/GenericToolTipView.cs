/*
 * Popup with a title and a body text. Show fills both directly. ShowFAQ opens the popup with a
 * loading placeholder and then fills it from the "general.faq" server call for the given id. If
 * the request fails or returns no question, the generic error popup is shown and this tooltip
 * closes.
 */
using System.Collections.Generic;
using System;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

using Random = UnityEngine.Random;

public class GenericToolTipView : MonoBehaviour
{
    public static GenericToolTipView Instance = default;
    public GenericToolTipView()
    {
        Instance = this;
    }

    [SerializeField]
    private MotionPopup motionPopup = default;
    [SerializeField]
    private TextMeshProUGUI titleText = default;
    [SerializeField]
    private TextMeshProUGUI contentText = default;

    /// <summary>
    /// Fills the text right after opening, so no request is involved.
    /// </summary>
    public void Show(string title, string content)
    {
        motionPopup.Show();
        titleText.text = title;
        contentText.text = content;
    }

    public void ShowFAQ(int faqID)
    {
        motionPopup.Show();
        // Placeholder shown until the server response replaces it; the body stays empty meanwhile.
        titleText.text = T._($"Loading...");
        contentText.text = "";
        
        // Load Title + Answer from API
        API.DoSingleApiCall(new APICall("general.faq", new Dictionary<string, object>() { { "id", faqID } },
                                        (data, errors) =>
                                        {
                                            // A reported error shows its first message in the
                                            // error popup and closes this tooltip.
                                            if (errors != null && errors.HasErrors())
                                            {
                                                GenericPopupView.Instance.Show(T._($"Error"), errors.Errors[0].Message);
                                                motionPopup.Hide();
                                            }
                                            else if (data.Exist("FAQQuestion") && data.Get("FAQQuestion") != null)
                                            {
                                                // The response's "FAQQuestion" record is wrapped in
                                                // FAQQuestion, and its title and answer replace the
                                                // placeholder.
                                                FAQQuestion faqQuestion = new FAQQuestion(data.GetData("FAQQuestion"));
                                                titleText.text = faqQuestion.Title;
                                                contentText.text = faqQuestion.Answer;
                                            }
                                            else
                                            {
                                                // Reached when the response has no "FAQQuestion" key
                                                // or its value is null; the message includes the
                                                // requested id, for example 12.
                                                GenericPopupView.Instance.Show(T._($"Error"), T._("FAQ question {0} can't be loaded", new object[] { faqID }));
                                                motionPopup.Hide();
                                            }
                                        }));
    }

    /// <summary>
    /// Hides the popup; a request still in flight is not cancelled by this.
    /// </summary>
    public void Hide()
    {
        motionPopup.Hide();
    }
}
