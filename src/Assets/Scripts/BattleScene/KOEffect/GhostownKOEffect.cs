/*
 * Starts the sound and particles at once, but removes the card's SpriteRenderer and updates the
 * struck side's life UI a long 2.75 seconds before koDuration. With koDuration 4, the card goes at
 * 1.25 s and the effect hides at 4 s.
 */
using UnityEngine;

/// <summary>
/// Custom KO Effect.
/// </summary>
public class GhostownKOEffect : KOEffect {

    public override void ShowEffect(SpriteRenderer affectedCard, bool isTargetPlayer) {

        SoundMng.Instance.PlaySFX("ko_ghostown");

        koGameObject.SetActive(true);
        koGameObject.GetComponent<ParticleSystem>().Play();

		// Destroying the card
		LeanTween.delayedCall(koDuration - 2.75f, () => {
			Object.Destroy(affectedCard);

			if (isTargetPlayer) {
				BattleScene.Instance.PlayerInBattleUI.RemoveLife(BattleMng.Instance.CurrentBattle.Player.Life);
			} else {
				BattleScene.Instance.OpponentInBattleUI.RemoveLife(BattleMng.Instance.CurrentBattle.Opponent.Life);
			}
		});

		LeanTween.delayedCall(koDuration, () => {
            koGameObject.SetActive(false);
        });
    }
}
