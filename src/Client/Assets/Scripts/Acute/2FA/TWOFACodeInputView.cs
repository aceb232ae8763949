/*
 * Shows a popup asking for a 2FA code. If the player has no 2FA and the caller does not force it,
 * the popup stays closed and the skip callback runs instead. While the popup is open, a coroutine
 * updates the send-code button and its label once a second from a cooldown timestamp, which both
 * callbacks of the send request set. Confirming passes the entered text to the validate callback;
 * cancelling calls the cancel callback. Both then hide the popup and stop the coroutine.
 */
using System.Collections;
using UnityEngine;
using TMPro;
using System;

public class TWOFACodeInputView : MonoBehaviour
{
	public static TWOFACodeInputView Instance;
	[SerializeField] MotionPopup motionPopup;
	[SerializeField] TMP_InputField codeInput;
	[SerializeField] TextMeshProUGUI codeSendTimerText;
	[SerializeField] UnityEngine.UI.Button sendCodeBtn;
	Action<string> onValidate;
	Action onCancel;
	/// <summary>
	/// Time until which another code cannot be requested. It is compared with AcuteUtils.Timestamp.
	/// </summary>
	long cooldownTimestamp;
	string phoneNumber;
	Coroutine refreshTimerCr;

	public TWOFACodeInputView()
    {
		Instance = this;
	}

	public void Show(Action<string> validate, Action onSkip, Action cancel = null, bool force = false, string phone = "") {
		if (!PlayerMng.Instance.Player.Has2FA && !force) {
			onSkip?.Invoke();
			return;
		}

		motionPopup.Show();
		onValidate = validate;
		onCancel = cancel;
		phoneNumber = phone;
		codeInput.text = "";
		Coroutines.SecureStart(RefreshTimer(), ref refreshTimerCr);
	}

	public void Hide() {
		motionPopup.Hide();
		Coroutines.SecureStop(ref refreshTimerCr);
	}

	public void OnSendCode() {
		// The button is disabled at once. RefreshTimer re-enables it on its next tick if the
		// cooldown is already past.
		sendCodeBtn.interactable = false;
		PlayerMng.Instance.Send2FACode((timer) => {
			cooldownTimestamp = timer;
		}, (timer) => {
			cooldownTimestamp = timer;
		}, phoneNumber);
	}

	public void OnOk() {
		// An empty code shows an error and leaves the popup open.
		if (codeInput.text.Length <= 0) {
			GenericPopupView.Instance.Show(T._("Error"),  T._("Please enter the 2FA code you received"));
			return;
		}
		onValidate?.Invoke(codeInput.text);
		Hide();
	}

	public void OnCancel() {
		onCancel?.Invoke();
		Hide();
	}

	IEnumerator RefreshTimer() {
		// This loop also ends when Hide stops the coroutine.
		while (gameObject.activeSelf) {
			if (cooldownTimestamp > AcuteUtils.Timestamp) {
				sendCodeBtn.interactable = false;
				codeSendTimerText.text = T._("Wait") + " " + TextUtils.GetTimerTextFromTimestamp(cooldownTimestamp);
			} else {
				codeSendTimerText.text = T._("Receive a 2FA code");
				sendCodeBtn.interactable = true;
			}
			yield return new WaitForSeconds(1);
		}
	}
}
