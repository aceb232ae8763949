using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GenericPopupView : MonoBehaviour
{
    /// <summary>
    /// Set from the constructor, so it holds the most recently constructed view; callers reach the
    /// popup through it rather than through a scene reference.
    /// </summary>
    public static GenericPopupView Instance;

    [Header("infos")]
    [SerializeField] private TextMeshProUGUI titleText;
    [SerializeField] private TextMeshProUGUI contentText;
    [SerializeField] private TextMeshProUGUI contentIfInputText;
    [SerializeField] private TextMeshProUGUI timerText;
    [Header("Buttons")]
    [SerializeField] private GameObject okBtn;
    [SerializeField] private GameObject yesBtn;
    [SerializeField] private GameObject noBtn;
    [Header("Input Field")]
    [SerializeField] private TMP_InputField inputField;
    [SerializeField] private TextMeshProUGUI inputFieldPlaceholderText;
    [Header("Gauge")]
    [SerializeField] private GameObject gaugeZone;
    [SerializeField] private Image gaugeImg;
    [SerializeField] private TextMeshProUGUI gaugeText;

    /// <summary>
    /// Filled by the Show overloads and read by OnYes and OnNo. The one-button Show clears yesCb
    /// and noCb, so its OK button only closes the popup.
    /// </summary>
    private Action yesCb;
    private Action<string> yesInputCb;
    private Action noCb;

    public GenericPopupView()
    {
        Instance = this;
    }

    public void Show(string title, string content)
    {
        gameObject.SetActive(true);

        titleText.text = title;

        contentText.gameObject.SetActive(true);
        contentIfInputText.gameObject.SetActive(false);
        contentText.text = content;

        inputField.gameObject.SetActive(false);

        timerText.text = "";

        okBtn.SetActive(true);
        yesBtn.SetActive(false);
        noBtn.SetActive(false);

        yesCb = null;
        noCb = null;
    }

    /// <summary>
    /// Either callback may be null; OnYes and OnNo then only hide the popup.
    /// </summary>
    public void Show(string title, string content, Action onYes, Action onNo)
    {
        gameObject.SetActive(true);

        titleText.text = title;

        contentText.gameObject.SetActive(true);
        contentIfInputText.gameObject.SetActive(false);
        contentText.text = content;

        inputField.gameObject.SetActive(false);

        timerText.text = "";

        yesCb = onYes;
        noCb = onNo;

        okBtn.SetActive(false);

        yesBtn.SetActive(true);
        yesBtn.GetComponentInChildren<TextMeshProUGUI>().text = T._("Yes");
        noBtn.SetActive(true);
        noBtn.GetComponentInChildren<TextMeshProUGUI>().text = T._("No");
    }

    public void Show(string title, string content, Action onYes) => Show(title, content, onYes, null);

    /// <summary>
    /// maskInput is passed on as the password flag, and the cancel callback is null, so No only
    /// hides the popup.
    /// </summary>
    public void Show(string title, string content, string placeholder, Action<string> onValidate, bool maskInput = false) => Show(title, content, placeholder, onValidate, null, maskInput);

    public void Show(string title, string content, string placeholder, Action<string> onValidate, Action onCancel, bool password = false)
    {
        gameObject.SetActive(true);

        titleText.text = title;

        // OnYes reads which content text is active to choose between yesCb and yesInputCb, so this
        // swap must stay in step with the other overloads.
        contentText.gameObject.SetActive(false);
        contentIfInputText.gameObject.SetActive(true);
        contentIfInputText.text = content;

        inputField.gameObject.SetActive(true);
        inputField.inputType = password? TMP_InputField.InputType.Password : TMP_InputField.InputType.Standard;
        // Clearing the field stops text from an earlier prompt being submitted again.
        inputField.text = "";
        inputFieldPlaceholderText.text = placeholder;

        timerText.text = "";

        yesInputCb = onValidate;
        noCb = onCancel;

        okBtn.SetActive(false);

        yesBtn.SetActive(true);
        yesBtn.GetComponentInChildren<TextMeshProUGUI>().text = T._("Yes");
        noBtn.SetActive(true);
        noBtn.GetComponentInChildren<TextMeshProUGUI>().text = T._("No");
    }

    /// <summary>
    /// RefreshTimer(30) sets the text to "30", a space, then the returned label. Every Show
    /// overload blanks it again.
    /// </summary>
    public void RefreshTimer(int seconds)
    {
        timerText.text = seconds.ToString() + " " + T._("seconds left");
    }

    /// <summary>
    /// perOne is a fraction of the full fill, so 0.25 fills a quarter of the image. Show never
    /// touches the gauge zone, so it stays visible across later Show calls until Hide turns it off.
    /// </summary>
    public void SetGauge(float perOne, string text = "")
    {
        gaugeZone.SetActive(true);
        gaugeImg.fillAmount = perOne;
        gaugeText.text = text;
    }

    public void HideButtons()
    {
        okBtn.SetActive(false);
        yesBtn.SetActive(false);
        noBtn.SetActive(false);
    }
    
    public void Hide()
    {
        gaugeZone.SetActive(false);
        gameObject.SetActive(false);
    }

    public void OnBack()
    {
        Hide();
    }

    public void OnYes()
    {
        if(contentIfInputText.gameObject.activeSelf == false)
        {
            // normal case
            if (yesCb != null)
            {
                // The popup is hidden before the callback runs, so the callback can open another
                // popup with Show, which reactivates the object. Hiding afterwards would close
                // that new popup.
                OnBack();
                yesCb();
                return;
            }
        }
        else
        {
            // input case
            if (yesInputCb != null)
            {
                OnBack();
                // The callback receives the field text as typed, which may be empty.
                yesInputCb(inputField.text);
                return;
            }
        }

        // With no callback for the active mode, Yes just closes the popup.
        OnBack();   
    }

    public void OnNo()
    {
        if (noCb != null)
        {
            // The same hide-then-invoke order as OnYes applies here, so a cancel callback can open
            // a new popup.
            OnBack();
            noCb();
            return;
        }

        OnBack();
    }
}
