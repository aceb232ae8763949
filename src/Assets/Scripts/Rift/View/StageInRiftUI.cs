/*
 * Fills and animates the side panel showing the current rift's stage: stage number, upcoming
 * fight, picks left, rewards, weather, instability and prismatic mode. RiftMng's current rift and
 * the weather manager are read fresh on each RefreshStageInfos call. The same counters are written
 * into both the big and the small layout, and only the group matching isSmall is shown.
 * OnFoldUnfold flips that flag, refreshes, resizes the panel and shifts the camera. While the
 * panel is enabled, a LeanTween loop scrolls the weather line back and forth.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class StageInRiftUI : MonoBehaviour {

	//-----------------------------------------
	// Reference
	//-----------------------------------------
	
	[Header("Stage Infos")]
	[SerializeField] private TextMeshProUGUI stageText;
	[SerializeField] private TextMeshProUGUI stageSmallText;
	[SerializeField] private TextMeshProUGUI fightNumberText;
	[SerializeField] private TextMeshProUGUI fightNumberSmallText;
	[SerializeField] private TextMeshProUGUI drawLeftText;
	[SerializeField] private TextMeshProUGUI drawLeftSmallText;
	[SerializeField] private TextMeshProUGUI rewardsText;
	[SerializeField] private TextMeshProUGUI rewardsSmallText;
	[SerializeField] private ScrollRect weatherScroll;
	[SerializeField] private Image weatherIcon;
	[SerializeField] private TextMeshProUGUI weatherText;
	[SerializeField] private GameObject instabilityGroup;
	[SerializeField] private TextMeshProUGUI instabilityMultiplierText;
	[SerializeField] private TextMeshProUGUI pickPerkTitleText;
	[SerializeField] private GameObject bigInfosGroup;
	[SerializeField] private GameObject smallInfosGroup;
	[SerializeField] private TextMeshProUGUI exitText;

	[Header("Prismatic mode")]
	[SerializeField] private GameObject prismaticModeText;
	[SerializeField] private GameObject prismaticSmallModeIcon;
	[SerializeField] private GameObject prismaticModeBorder;

	public TextMeshProUGUI PickPerkTitleText { get { return pickPerkTitleText; } }

	/// <summary>
	/// False means the wide layout; only OnFoldUnfold changes it.
	/// </summary>
	private bool isSmall;
	public bool IsSmall { get { return isSmall; } }

	[System.Serializable]
	struct WeatherIcons {
		[SerializeField] private int weatherID;
		[SerializeField] private Sprite weatherIcon;
	}

	//-----------------------------------------
	// MonoBehaviour methods
	//-----------------------------------------

	public void OnEnable() {
		// Cancels first so that enabling the panel again cannot start a second scroll loop; the
		// loop begins after one second.
		LeanTween.cancel(weatherScroll.gameObject);
		LeanTween.delayedCall(weatherScroll.gameObject, 1f, ScrollWeather);
	}

	public void OnDisable() {
		LeanTween.cancel(weatherScroll.gameObject, false);
	}

	//-----------------------------------------
	// Public methods
	//-----------------------------------------

	public void RefreshStageInfos() {
		if (isSmall) {
			bigInfosGroup.SetActive(false);
			smallInfosGroup.SetActive(true);
			// The small layout empties the exit label, while the big one shows a translated
			// "Exit".
			exitText.GetComponent<Translatable>().X_Start("").Translate();
		} else {
			bigInfosGroup.SetActive(true);
			smallInfosGroup.SetActive(false);
			exitText.GetComponent<Translatable>().T_Start("Exit").Translate();
		}

		stageText.text = RiftMng.Instance.CurrentRift.Stage.StageNumber.ToString();
		// FightsCount + 1 shows the fight about to be played, counted from 1: with 0 fights done
		// the label reads 1.
		fightNumberText.text = (RiftMng.Instance.CurrentRift.FightsCount + 1).ToString();
		drawLeftText.text = RiftMng.Instance.CurrentRift.PicksLeftCount.ToString();
		rewardsText.text = RiftMng.Instance.CurrentRift.RewardsCount.ToString();

		stageSmallText.text = RiftMng.Instance.CurrentRift.Stage.StageNumber.ToString();
		fightNumberSmallText.text = (RiftMng.Instance.CurrentRift.FightsCount + 1).ToString();
		drawLeftSmallText.text = RiftMng.Instance.CurrentRift.PicksLeftCount.ToString();
		rewardsSmallText.text = RiftMng.Instance.CurrentRift.RewardsCount.ToString();

		// The group is hidden at 0%, but the text is written either way; {0} and {1} wrap the word
		// in red and {2} is the percentage.
		instabilityGroup.SetActive(RiftMng.Instance.CurrentRift.Stage.InstabilityPercentage != 0);
		instabilityMultiplierText.text = T._("{0}Instability{1} damages +{2}%", "<color=red>", "</color>", RiftMng.Instance.CurrentRift.Stage.InstabilityPercentage);

		// Weather is hidden on FIRECAMP, SHIELD_FACTORY, TRAINING, LEADER and OCULUS stages; the
		// same test is repeated for the scroll, the icon and the text.
		weatherScroll.gameObject.SetActive(RiftMng.Instance.CurrentRift.Stage.GetStageType() != RiftConfig.STAGE.FIRECAMP && RiftMng.Instance.CurrentRift.Stage.GetStageType() != RiftConfig.STAGE.SHIELD_FACTORY && RiftMng.Instance.CurrentRift.Stage.GetStageType() != RiftConfig.STAGE.TRAINING && RiftMng.Instance.CurrentRift.Stage.GetStageType() != RiftConfig.STAGE.LEADER && RiftMng.Instance.CurrentRift.Stage.GetStageType() != RiftConfig.STAGE.OCULUS);
		
		weatherIcon.sprite = RiftWeathersMng.Instance.GetWeather(RiftMng.Instance.CurrentRift.Stage).WeatherIcon;
		weatherIcon.gameObject.SetActive(RiftMng.Instance.CurrentRift.Stage.GetStageType() != RiftConfig.STAGE.FIRECAMP && RiftMng.Instance.CurrentRift.Stage.GetStageType() != RiftConfig.STAGE.SHIELD_FACTORY && RiftMng.Instance.CurrentRift.Stage.GetStageType() != RiftConfig.STAGE.TRAINING && RiftMng.Instance.CurrentRift.Stage.GetStageType() != RiftConfig.STAGE.LEADER && RiftMng.Instance.CurrentRift.Stage.GetStageType() != RiftConfig.STAGE.OCULUS);

		RiftWeather weather = RiftWeathersMng.Instance.GetWeather(RiftMng.Instance.CurrentRift.Stage);
		string weatherText = weather.WeatherDescription;
		int weatherIntensity = RiftMng.Instance.CurrentRift.Stage.GetWeatherIntensity();
		string weatherFigure = weatherIntensity.ToString();
		// Wind intensity gets an explicit sign: 3 becomes "+3", negative values keep the minus
		// from ToString, and 0 swaps the description for the no-wind message. The red tags fill
		// {0} and {1}, and the figure fills {2}.
		if (weather.WeatherType == RiftConfig.WEATHER.WIND) {
			if (weatherIntensity > 0) {
				weatherFigure = "+" + weatherIntensity.ToString();
			} else if (weatherIntensity == 0) {
				weatherText = T._TAG("{0}WIND ALERT{1} No wind");
			}
		}
		this.weatherText.GetComponent<Translatable>().X_Start(weatherText, new List<object> { "<color=#FF0600>", "</color>", weatherFigure }).Translate();
		this.weatherText.gameObject.SetActive(RiftMng.Instance.CurrentRift.Stage.GetStageType() != RiftConfig.STAGE.FIRECAMP && RiftMng.Instance.CurrentRift.Stage.GetStageType() != RiftConfig.STAGE.SHIELD_FACTORY && RiftMng.Instance.CurrentRift.Stage.GetStageType() != RiftConfig.STAGE.TRAINING && RiftMng.Instance.CurrentRift.Stage.GetStageType() != RiftConfig.STAGE.LEADER && RiftMng.Instance.CurrentRift.Stage.GetStageType() != RiftConfig.STAGE.OCULUS);

		prismaticModeText.SetActive(RiftMng.Instance.CurrentRift.PrismaticMode);
		prismaticSmallModeIcon.SetActive(RiftMng.Instance.CurrentRift.PrismaticMode);
		prismaticModeBorder.SetActive(RiftMng.Instance.CurrentRift.PrismaticMode);
	}

	/// <summary>
	/// Refreshes this panel and the rest of the scene, then applies the new size. Folding narrows
	/// the panel to 125 and moves the camera by 3.25; unfolding widens it to 380 and moves the
	/// camera by -3.25, so a fold followed by an unfold cancels out. The height is kept.
	/// </summary>
	private void FoldUnfold() {
		RefreshStageInfos();
		RiftScene.Instance.RefreshOtherInfos();

		if (isSmall) {
			RiftScene.Instance.MoveCameraOf(3.25f);
			GetComponent<RectTransform>().sizeDelta = new Vector2(125, GetComponent<RectTransform>().sizeDelta.y);
		} else {
			RiftScene.Instance.MoveCameraOf(-3.25f);
			GetComponent<RectTransform>().sizeDelta = new Vector2(380, GetComponent<RectTransform>().sizeDelta.y);
		}
	}

	public void OnFoldUnfold() {
		// The flag must flip before FoldUnfold runs, because FoldUnfold reads it.
		SoundMng.Instance.PlaySFX("rift_panel_foldunfold", 1f);
		isSmall = !isSmall;
		FoldUnfold();
	}

	/// <summary>
	/// Cancelling and resetting the scale makes a new call restart from normal size. After 0.5 s
	/// the title stretches to 1.2 wide and 1.5 tall over 0.3 s, then each axis eases back to 1 over
	/// another 0.3 s.
	/// </summary>
	public void BounceActionText() {
		LeanTween.cancel(pickPerkTitleText.gameObject);
		pickPerkTitleText.transform.localScale = Vector3.one;
		LeanTween.delayedCall(pickPerkTitleText.gameObject, 0.5f, delegate() {
			LeanTween.scaleX(pickPerkTitleText.gameObject, 1.2f, 0.3f).setEase(LeanTweenType.easeOutBack).setOnComplete(delegate() {
				LeanTween.scaleX(pickPerkTitleText.gameObject, 1, 0.3f).setEase(LeanTweenType.easeOutBack);
			});
			LeanTween.scaleY(pickPerkTitleText.gameObject, 1.5f, 0.3f).setEase(LeanTweenType.easeOutBack).setOnComplete(delegate() {
				LeanTween.scaleY(pickPerkTitleText.gameObject, 1f, 0.3f).setEase(LeanTweenType.easeOutBack);
			});
		});
	}

	public void OnInstabilityToolTip() {
		GenericToolTipView.Instance.Show(T._("Instability"), T._("When a stage takes too long to finish, an instability appears and damages inflicted and received are increased. The multiplier increase after each fight until the stage is complete, so knock your opponent fast!"));
	}

	//-----------------------------------------
	// Private methods
	//-----------------------------------------

	private void ScrollWeather() {
		// One cycle scrolls left to right over 10 s, waits 1 s, scrolls back over 1 s, waits 0.5
		// s, then calls itself again, about 12.5 s in all. Cancelling first keeps a single chain
		// running, and OnDisable cancelling this object's tweens is what stops it.
		LeanTween.cancel(weatherScroll.gameObject, false);
		weatherScroll.horizontalNormalizedPosition = 0;
		LeanTween.value(weatherScroll.gameObject, delegate(float value) {
			weatherScroll.horizontalNormalizedPosition = value;
		}, 0, 1f, 10f).setEase(LeanTweenType.easeOutQuad).setOnComplete(delegate() {
			LeanTween.delayedCall(weatherScroll.gameObject, 1f, delegate() {
				LeanTween.value(weatherScroll.gameObject, delegate(float value) {
					weatherScroll.horizontalNormalizedPosition = value;
				}, 1f, 0, 1f).setEase(LeanTweenType.easeInOutQuad).setOnComplete(delegate() {
					LeanTween.delayedCall(weatherScroll.gameObject, 0.5f, delegate() {
						ScrollWeather();
					});
				});
			});
		});
	}
}
