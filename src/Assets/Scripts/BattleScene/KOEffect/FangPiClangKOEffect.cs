/*
 * Plays a knockout where the card tears into four pieces. At koDuration minus 1.25 seconds the
 * card takes the top rip material and three copies of it take the left, bottom and right ones. The
 * hit side's life UI is updated, and all four pieces fall, slide apart and tilt over 0.6 seconds.
 * The effect object is hidden at koDuration.
 */
using UnityEngine;

/// <summary>
/// Custom KO Effect.
/// </summary>
public class FangPiClangKOEffect : KOEffect {

	/// <summary>
	/// Ripped materials.
	/// </summary>
	[Header("Ripping materials")]
	[SerializeField]
	private Material topRipMat;
	/// <summary>
	/// Each material draws one torn piece: the original card gets the top one and the three copies
	/// made in ShowEffect get the others.
	/// </summary>
	[SerializeField]
	private Material leftRipMat;
	[SerializeField]
	private Material bottomRipMat;
	[SerializeField]
	private Material rightRipMat;

    public override void ShowEffect(SpriteRenderer affectedCard, bool isTargetPlayer) {

        SoundMng.Instance.PlaySFX("ko_fangpiclang");

        koGameObject.SetActive(true);
        koGameObject.GetComponent<ParticleSystem>().Play();

        LeanTween.delayedCall(koDuration - 1.25f, () => {

			affectedCard.material = topRipMat;

			// Each copy is created under the card's parent and placed at its local position, so
			// all four pieces start stacked exactly on the card.
			GameObject trg1 = Object.Instantiate(affectedCard.gameObject, affectedCard.transform.parent, false);
			trg1.transform.localPosition = affectedCard.transform.localPosition;
			trg1.GetComponent<SpriteRenderer>().material = leftRipMat;

			GameObject trg2 = Object.Instantiate(affectedCard.gameObject, affectedCard.transform.parent, false);
			trg2.transform.localPosition = affectedCard.transform.localPosition;
			trg2.GetComponent<SpriteRenderer>().material = bottomRipMat;

			GameObject trg3 = Object.Instantiate(affectedCard.gameObject, affectedCard.transform.parent, false);
			trg3.transform.localPosition = affectedCard.transform.localPosition;
			trg3.GetComponent<SpriteRenderer>().material = rightRipMat;

			// Removing life
			if (isTargetPlayer) {
				BattleScene.Instance.PlayerInBattleUI.RemoveLife(BattleMng.Instance.CurrentBattle.Player.Life);
			} else {
				BattleScene.Instance.OpponentInBattleUI.RemoveLife(BattleMng.Instance.CurrentBattle.Opponent.Life);
			}

			// Tweening
			LeanTween.moveLocalY(affectedCard.gameObject, affectedCard.transform.localPosition.y - 2.5f, 0.6f).setEase(LeanTweenType.easeInBack);
			// All targets are measured from the card's starting local position: the pieces drop by
			// 2.5, 2.25, 2 and 1.75 units, so the top piece falls furthest.
			LeanTween.moveLocalY(trg1.gameObject, affectedCard.transform.localPosition.y - 2.25f, 0.6f).setEase(LeanTweenType.easeInBack);
			LeanTween.moveLocalY(trg2.gameObject, affectedCard.transform.localPosition.y - 2f, 0.6f).setEase(LeanTweenType.easeInBack);
			LeanTween.moveLocalY(trg3.gameObject, affectedCard.transform.localPosition.y - 1.75f, 0.6f).setEase(LeanTweenType.easeInBack);

			// Sideways, the left and right pieces spread 1.5 units out each way while the top and
			// bottom pieces shift only 0.1, with a quadratic ease-in.
			LeanTween.moveLocalX(affectedCard.gameObject, affectedCard.transform.localPosition.x - 0.1f, 0.6f).setEase(LeanTweenType.easeInQuad);
			LeanTween.moveLocalX(trg1.gameObject, affectedCard.transform.localPosition.x - 1.5f, 0.6f).setEase(LeanTweenType.easeInQuad);
			LeanTween.moveLocalX(trg2.gameObject, affectedCard.transform.localPosition.x + 0.1f, 0.6f).setEase(LeanTweenType.easeInQuad);
			LeanTween.moveLocalX(trg3.gameObject, affectedCard.transform.localPosition.x + 1.5f, 0.6f).setEase(LeanTweenType.easeInQuad);

			// These are target Z angles in degrees, reached over the same 0.6 seconds as the
			// moves.
			LeanTween.rotateZ(affectedCard.gameObject, -10, 0.6f);
			LeanTween.rotateZ(trg1.gameObject, 20, 0.6f);
			LeanTween.rotateZ(trg2.gameObject, 5, 0.6f);
			LeanTween.rotateZ(trg3.gameObject, -25, 0.6f);
		});

        LeanTween.delayedCall(koDuration, () => {
            // Hides the effect object at koDuration.
            koGameObject.SetActive(false);
        });
    }
}
