/*
 * Popup that asks for a phone number together with its country prefix and passes the combined
 * string to the caller. Show stores the validate and cancel callbacks, preselects a country from
 * the current culture's language code and shows that country's flag and prefix. currentCountryCode
 * is an index into PhoneCountryCodes.PhoneCountries, not a dialing code, and it is shared by the
 * selector, the refresh and OnOk.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PhoneNumberInputView : MonoBehaviour
{
    public static PhoneNumberInputView Instance;

    /// <summary>
    /// Index into PhoneCountries that is kept when no entry matches the locale.
    /// </summary>
    int currentCountryCode = 231;

    Action<string> onValidate;
    Action onCancel;

    [SerializeField] MotionPopup motionPopup;

    [Space]
    [SerializeField] TMP_InputField phoneInput;
    [SerializeField] Image flagImg;
    [SerializeField] TextMeshProUGUI countryIndicatorText;

    public PhoneNumberInputView()
    {
        Instance = this;
    }

    public void Show(Action<string> validate, Action cancel)
    {
        motionPopup.Show();

        onValidate = validate;
        onCancel = cancel;

        SetCountryByLocale();
        RefreshCountry();
    }

    void RefreshCountry()
    {
        flagImg.sprite = Resources.Load<Sprite>("Flags/" + PhoneCountryCodes.PhoneCountries[currentCountryCode].Iso.ToUpper());
        countryIndicatorText.text = "(" + PhoneCountryCodes.PhoneCountries[currentCountryCode].Prefix + ")";
    }

    public void OnSelectCountry()
    {
        Dictionary<string, Sprite> countries = new Dictionary<string, Sprite>();

        foreach (CountryPhone c in PhoneCountryCodes.PhoneCountries)
        {
            // Labels are "Name (Prefix)". Dictionary.Add throws if two countries produce the same
            // label.
            countries.Add(c.Name + " (" + c.Prefix + ")", Resources.Load<Sprite>("Flags/" + c.Iso.ToUpper()));
        }

        GenericScrollableSelectorPopup.Instance.ShowOptions(countries, currentCountryCode, (int selected) =>
        {
            currentCountryCode = selected;
            RefreshCountry();
        });
    }

    public void OnOk()
    {
        // Only the digit count is checked: "( ) -" strips to nothing and triggers the error, while
        // "06 12" passes and is sent with its spaces kept, directly after the prefix.
        if (System.Text.RegularExpressions.Regex.Replace(phoneInput.text, @"[^0-9]", "").Length <= 0)
        {
            GenericPopupView.Instance.Show(T._("Error"), T._("Please enter a valid phone number to enable 2FA"));
            return;
        }

        onValidate?.Invoke(PhoneCountryCodes.PhoneCountries[currentCountryCode].Prefix + phoneInput.text);
        motionPopup.Hide(null);
    }

    public void OnCancel()
    {
        onCancel?.Invoke();
        motionPopup.Hide(null);
    }

    void SetCountryByLocale()
    {
        // The comparison uses the language code, not the region, so "fr-FR" yields "fr" and
        // selects the first country whose Iso equals "fr" in any case. When nothing matches, the
        // previous index stays selected.
        string q = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;

        int i = 0;
        foreach(CountryPhone c in PhoneCountryCodes.PhoneCountries)
        {
            if (c.Iso.ToLower().Equals(q.ToLower()))
            {
                currentCountryCode = i;
                return;
            }
            ++i;
        }
    }
}
