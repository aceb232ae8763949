/*
 * Shows one progressed mission at a time as a bar that slides in from the left, and a popup that
 * lists the current objectives. ShowProgressedMission stores the mission and slides the bar in. An
 * unfinished mission hides itself after five seconds, while a finished one waits for the reward
 * button or a skip. Hiding slides the bar out and deactivates it, then asks MissionsProgressMng
 * for the next progressed mission, so the slide-out completion drives a display loop between the
 * two classes.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;


public class ProgressedMissionsView : MonoBehaviour
{
	public static ProgressedMissionsView Instance = null;

	/// <summary>
	/// True while the mission bar object is active; ShowMissionBar checks it so that a bar already
	/// on screen does not slide in again.
	/// </summary>
	public bool IsShowingMission
	{
		get
		{
			return missionDisplayed.gameObject.activeSelf;
		}
	}

	[SerializeField] MissionInListPrefab missionDisplayed = default;
	[SerializeField] GameObject progressBarBg = default;
	[SerializeField] GameObject missionRewardBtn = default;
	[SerializeField] GameObject progressTextPrefab = default;


	[Header("Objectives list")]
	[SerializeField] MotionPopup objectivesMotionPopup = default;
	[SerializeField] Transform objectiveListLayout = default;
	[SerializeField] GameObject objectivePrefab = default;

	PlayerMission currentMission;

	/// <summary>
	/// LeanTween id of the pending five-second auto-hide, or -1 when none is pending;
	/// OnSkipMissionShown cancels it so the bar is not hidden a second time.
	/// </summary>
	int showMissionTweenID = -1;


	public ProgressedMissionsView()
	{
		Instance = this;
	}

	public void ShowProgressedMission(PlayerMission m)
	{
		currentMission = m;
		ShowMissionBar();
		
		// Only unfinished missions get the five-second auto-hide; a finished one stays until
		// OnShowRewards or OnSkipMissionShown is called.
		if (!currentMission.IsDone)
		{
			showMissionTweenID = LeanTween.delayedCall(5f, () =>
			{
				showMissionTweenID = -1;
				HideMissionBar();
			}).uniqueId;
		}
	}

	public void OnSkipMissionShown()
	{
		if (showMissionTweenID != -1)
		{
			LeanTween.cancel(showMissionTweenID);
			showMissionTweenID = -1;
		}
		HideMissionBar();
	}

	public void OnShowRewards()
	{
		// Rewards can only be claimed from a finished mission; the bar is then hidden through the
		// skip path, which also cancels any pending timer.
		if (!currentMission.IsDone)
			return;

		LightRewardsView.Instance.ShowRewards(currentMission.MissionPrizes);
		OnSkipMissionShown();
	}



	void ShowMissionBar()
	{
		if (IsShowingMission)
			return;

		missionDisplayed.gameObject.SetActive(true);
		progressBarBg.SetActive(!currentMission.IsDone);
		missionRewardBtn.SetActive(currentMission.IsDone);
		missionDisplayed.SetMission(currentMission, true, OnShowRewards);
		// The bar starts off-screen at x -1000, so the tween below slides it to x 400 over half a
		// second.
		missionDisplayed.GetComponent<RectTransform>().anchoredPosition = new Vector3(-1000, 250, 0);
		// The gained amount, for example "+3", floats up from the bar half a second after the bar
		// starts moving.
		if (currentMission.ProgressSinceLastUpdate > 0)
		{
			LeanTween.delayedCall(0.5f, () =>
			{
				SpawnMovingText("+" + currentMission.ProgressSinceLastUpdate.ToString());
			});
		}
		TweenUtils.MoveAnchoredX(missionDisplayed.GetComponent<RectTransform>(), 400, 0.5f).setEase(LeanTweenType.easeInOutCubic);
	}

	void HideMissionBar()
	{
		// The next mission is requested only after the slide-out finishes, so the next bar starts
		// only once this one is gone.
		TweenUtils.MoveAnchoredX(missionDisplayed.GetComponent<RectTransform>(), -1000, 0.5f).setEase(LeanTweenType.easeInOutCubic).setOnComplete(() =>
		{
			missionDisplayed.gameObject.SetActive(false);
			MissionsProgressMng.Instance.ShowNextProgressedMission();
		});
	}

	void SpawnMovingText(string text)
	{
		// The text starts flattened (Y scale 0) at the bar position, pops to a tall 2x3 shape and
		// settles at a uniform 2.5 within 0.3 seconds, while it fades out and rises 100 units over
		// three seconds; the move completion then destroys it.
		GameObject sTP = Instantiate(progressTextPrefab, transform, false);
		sTP.transform.position = missionDisplayed.transform.position;
		sTP.transform.localScale = new Vector3(1f, 0f, 1f) * 2.5f;
		TextMeshProUGUI tSTP = sTP.GetComponent<TextMeshProUGUI>();
		tSTP.text = text;
		tSTP.color = Color.yellow;
		tSTP.fontMaterial.SetColor("_UnderlayColor", Color.black);
		tSTP.SetMaterialDirty();
		tSTP.alpha = 1f;
		LeanTween.value(sTP, (float value) =>
		{
			tSTP.alpha = value;
		}, 1f, 0f, 3f);
		LeanTween.scale(sTP, new Vector3(2f, 3f, 2f) * 2.5f, 0.15f).setOnComplete(delegate ()
		{
			LeanTween.scale(sTP, new Vector3(1f, 1f, 1f) * 2.5f, 0.15f);
		});
		LeanTween.move(sTP, sTP.transform.position + new Vector3(0, 100, 0), 3f).setOnComplete(delegate ()
		{
			Destroy(sTP);
		});
	}


	public void ShowObjectiveList()
	{
		// Leftover entries are removed before one entry per objective is created.
		ClearObjectiveList();
		objectivesMotionPopup.Show();
		foreach (PlayerMission pm in MissionsProgressMng.Instance.Objectives)
		{
			Instantiate(objectivePrefab, objectiveListLayout, false).GetComponent<ObjectivePrefab>().SetObjective(pm);
		}
	}

	public void HideObjectiveList()
	{
		// Entries are destroyed only after the hide animation ends, so they stay visible while the
		// popup closes.
		objectivesMotionPopup.Hide(() =>
		{
			ClearObjectiveList();
		});
	}

	void ClearObjectiveList()
	{
		foreach (Transform t in objectiveListLayout)
		{
			Destroy(t.gameObject);
		}
	}
}
