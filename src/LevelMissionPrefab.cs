/*
 * Shows one mission in the level popup, with its name, icon, completion mark and the number shown
 * as its unlock level. SetMission stores the mission, the selected flag and the owning popup;
 * SetSelected only changes the selection and redraws.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LevelMissionPrefab : MonoBehaviour {

	[SerializeField] private TextMeshProUGUI nameText = null;
	[SerializeField] private Image iconImg = null;
	[SerializeField] private Image completedImg = null;
	[SerializeField] private Image avatarFrameImg = null;
	[SerializeField] private TextMeshProUGUI levelUnlockText = null;

	[SerializeField] private Color selectedColor;
	[SerializeField] private Color unselectedColor;

	private PlayerMission playerMission;
	private bool isSelected;

	private LevelPopupView levelPopupView;

	private System.Action onShowRewards;


	public PlayerMission PlayerMission { get { return playerMission; } }


	public void SetMission(PlayerMission pM, bool selected, LevelPopupView lPV)
	{
		playerMission = pM;
		isSelected = selected;
		levelPopupView = lPV;

		Refresh();
	}

	private void Refresh()
	{
		nameText.text = playerMission.Mission.Name;
		iconImg.sprite = Resources.Load<Sprite>("Missions/" + playerMission.Mission.IconName);
		completedImg.gameObject.SetActive(playerMission.IsDone);

		if (levelUnlockText != null)
		{
			// The selected entry is at full size and the others at 70%, with colors to match.
			levelUnlockText.transform.parent.localScale = (isSelected) ? Vector3.one : (Vector3.one * 0.7f);
			levelUnlockText.text = playerMission.Mission.Quantity.ToString();
			levelUnlockText.color = (isSelected) ? selectedColor : unselectedColor;
		}
	}

	public void OnShowRewards()
	{
		if (onShowRewards != null)
		{
			onShowRewards();
		}
	}

	public void OnClick()
	{
		// The popup is given this entry's index among its siblings, so entries must stay in the
		// same order as the popup's list.
		levelPopupView.OnLevelClick(this.transform.GetSiblingIndex());
	}

	public void SetSelected(bool s)
	{
		isSelected = s;

		Refresh();
	}


}
