/*
 * Starts the sound at once but shows the particle effect only after half a second. The card's
 * renderer is destroyed and the struck side's life UI updated 0.4 seconds before koDuration, then
 * the effect is hidden. With koDuration 2, the particles start at 0.5 s and the card goes at 1.6
 * s.
 */
using UnityEngine;

/// <summary>
/// Custom KO Effect.
/// </summary>
public class CosmohnutsKOEffect : KOEffect {

    public override void ShowEffect(SpriteRenderer affectedCard, bool isTargetPlayer) {

        SoundMng.Instance.PlaySFX("ko_cosmohnuts");

        LeanTween.delayedCall(0.5f, () => {
            koGameObject.SetActive(true);
            koGameObject.GetComponent<ParticleSystem>().Play();
        });

        // Card disappeared.
        LeanTween.delayedCall(koDuration - 0.4f, () => {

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
