/*
 * Shows a non-card reward on a 3D card object. SetReward stores the reward and can reveal it at
 * once. ShowReward flashes the sprite, activates the card at zero scale and applies Refresh. After
 * 0.25 s it scales the card to 1.75, moves it forward and back along Z and spins it one full turn.
 * Refresh picks the slot-1 material and value text from the reward type and may play a sound or
 * effect. HideReward destroys the card object and the value text.
 */
using System;
using TMPro;
using UnityEngine;

public class RewardPrefab : MonoBehaviour
{
    [SerializeField]
    GameObject cardObject;

    [SerializeField]
    TextMeshPro valueText;

    [SerializeField]
    Material[] rewardMaterials;

    [SerializeField]
    SpriteRenderer rewardSprite;

    Reward reward;
    public Reward Reward { get { return reward; } }

	public void SetReward(Reward r, bool showNow = false)
	{
		reward = r;
		if (showNow)
		{
			ShowReward();
		}
	}

	public void ShowReward()
	{
        TweenUtils.LerpSpriteRendererColor(rewardSprite, new Color(1, 1, 1, 1), 0.25f);

        // The fade-out starts when the 0.25 s fade-in ends, so the sprite flashes once.
        LeanTween.delayedCall(0.25f, delegate () {
            TweenUtils.LerpSpriteRendererColor(rewardSprite, new Color(1, 1, 1, 0), 0.25f);
        });

        cardObject.transform.localScale = Vector3.zero;
		cardObject.SetActive(true);
		valueText.gameObject.SetActive(true);
		// Refresh runs before the delayed growth, so the card already has its material and text
		// when it becomes visible.
		Refresh();

		LeanTween.delayedCall(0.25f, delegate ()
		{
			LeanTween.scale(cardObject.gameObject, Vector3.one * 1.75f, 0.33f);

			LeanTween.moveLocalZ(cardObject.gameObject, -8, 0.33f).setEase(LeanTweenType.easeInOutQuad).setOnComplete(delegate () {
				LeanTween.moveLocalZ(cardObject.gameObject, 0, 0.33f).setEase(LeanTweenType.easeInOutQuad);
			});

			LeanTween.rotateLocal(cardObject.gameObject, new Vector3(0, 120, 0), 0.22f).setOnComplete(delegate () {
				LeanTween.rotateLocal(cardObject.gameObject, new Vector3(0, 240, 0), 0.22f).setOnComplete(delegate () {
					LeanTween.rotateLocal(cardObject.gameObject, new Vector3(0, 360, 0), 0.22f);
				});
			});
		});
	}

	public void HideReward()
	{
		// Both objects are destroyed rather than deactivated, so hiding is final for this
		// instance.
		GameObject.Destroy(cardObject);
        GameObject.Destroy(valueText.gameObject);
    }

	void Refresh()
	{
		// materials is a copy of the array; it takes effect only through the assignment back after
		// the switch.
		Material[] materials = cardObject.GetComponent<Renderer>().materials;
		switch (reward.Type.ToLower())
		{
			case "playerxp":
            case "player_xp":
			case "battlepoints":
				materials[1] = rewardMaterials[1];
				valueText.text = "x" + reward.Value.ToString();
                SoundMng.Instance.PlaySFX("player_levelup", 1f);
                break;
			case "valleno":
				materials[1] = rewardMaterials[2];
				valueText.text = "x" + reward.Value.ToString();
                // Only valleno rewards of 100000 or more trigger the extra effect; a value of
                // 99999 does not.
                if (reward.Value >= 100000)
                    GenericFXsUI.Instance.ShowVallenoWon();
                break;
			case "credits":
				materials[1] = rewardMaterials[3];
				valueText.text = "x" + reward.Value.ToString();
				break;
			case "missionpoints":
				materials[1] = rewardMaterials[4];
				valueText.text = "x" + reward.Value.ToString();
				break;
            case "characterxp":
                materials[1] = rewardMaterials[5];
                valueText.text = "x" + reward.Value.ToString();
                break;
            case "theriftxp":
                materials[1] = rewardMaterials[6];
                valueText.text = "x" + reward.Value.ToString();
                break;
            default:
                materials[1] = rewardMaterials[0];
                // An unknown type puts its raw type name in front, so type "foo" with value 3
                // shows "foo x3".
                valueText.text = reward.Type + " x" + reward.Value.ToString();
                break;
		}
		cardObject.GetComponent<Renderer>().materials = materials;
	}
}
