/*
 * Shows onButton or offButton to match a boolean; IsOn and OnEnable only refresh the visuals,
 * while OnToggle also flips the state and invokes onToggleChanged.
 */
using UnityEngine;
using UnityEngine.Events;

public class AcuteToggle : MonoBehaviour
{
	public bool IsOn
	{
		get
		{
			return this.isOn;
		}
		set
		{
			this.isOn = value;
			this.RefreshToggle();
		}
	}

	protected void OnEnable()
	{
		this.RefreshToggle();
	}

	private void RefreshToggle()
	{
		this.onButton.SetActive(this.isOn);
		this.offButton.SetActive(!this.isOn);
	}

	public void OnToggle()
	{
		this.isOn = !this.isOn;
		this.RefreshToggle();
		// Setting IsOn never raises this event; only OnToggle does.
		if (this.onToggleChanged != null)
		{
			this.onToggleChanged.Invoke();
		}
	}

	[SerializeField]
	private GameObject onButton;

	[SerializeField]
	private GameObject offButton;

	[SerializeField]
	private UnityEvent onToggleChanged;

	private bool isOn;
}
