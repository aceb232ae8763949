/*
 * Shows a tooltip with the player's XP reserve as the current amount followed by a smaller " /
 * max" in text tags, opening and closing through MotionPopup.
 */
using TMPro;
using UnityEngine;

public class XPToolTipView : MonoBehaviour
{
	public static XPToolTipView Instance;

	[SerializeField] private MotionPopup motionPopup;
	[SerializeField] private TextMeshProUGUI xpText;

	public XPToolTipView()
	{
		Instance = this;
	}

	public void Show()
	{
		motionPopup.Show();
		xpText.text = TextUtils.GetCleanNumber(PlayerMng.Instance.Player.XPReserve.CurrentXP) + "<size=36> / " + TextUtils.GetCleanNumber(PlayerMng.Instance.Player.XPReserve.MaxXP) + "</size>";
		// When the reserve is full, the whole string is wrapped in a red color tag.
		if(PlayerMng.Instance.Player.XPReserve.IsFull)
			xpText.text = "<color=\"red\">" + xpText.text + "</color>";
	}

	public void Hide()
	{
		motionPopup.Hide();
	}
}
