/*
 * Confirmation popup for account deletion. Show stores the two callbacks and shows the password
 * field only when the player has set a password. RefreshYesButton enables Yes once the toggle is
 * on and, when a password is set, the field is not empty. Either answer invokes its callback and
 * then hides the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DeleteAccountPopupView : MonoBehaviour
{
    [SerializeField] private Button yesBtn;
    [SerializeField] private TMP_InputField inputField;
    [SerializeField] private Toggle toggle;

    private System.Action<string, bool> yesCb;
    private System.Action noCb;

    public void Show( System.Action<string, bool> onValidate, System.Action onCancel )
    {
        gameObject.SetActive( true );
        yesCb = onValidate;
        noCb = onCancel;

        inputField.gameObject.SetActive( PlayerMng.Instance.Player.IsPasswordSet );
        RefreshYesButton();
    }

    public void RefreshYesButton()
    {
        if ( PlayerMng.Instance.Player.IsPasswordSet == false )
        {
            yesBtn.interactable = toggle.isOn;
        }
        else
        {
            yesBtn.interactable = inputField.text.Length > 0 && toggle.isOn;
        }
    }

    public void OnBack()
    {
        gameObject.SetActive( false );
    }

    public void OnYes()
    {
        yesCb?.Invoke( inputField.text, toggle.isOn );
        OnBack();
    }

    public void OnNo()
    {
        noCb?.Invoke();
        OnBack();
    }
}
