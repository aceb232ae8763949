using TMPro;
using UnityEngine;

/// <summary>
/// Shows a character dialogue line by copying its text into the text field.
/// </summary>
public class FightDialogUI : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI dialogText;

	public void SetDialog(CharacterDialogueLine dialog) {
		dialogText.text = dialog.Text;
	}
}
