/*
 * Runs one knockout animation: the sound and particle system start at once, the card is taken away
 * one second before koDuration runs out, and the effect object is hidden at koDuration.
 */
using UnityEngine;

/// <summary>
/// Custom KO Effect.
/// </summary>
public class AllStarsKOEffect : KOEffect {

    public override void ShowEffect(SpriteRenderer affectedCard, bool isTargetPlayer) {

        koGameObject.SetActive(true);
        koGameObject.GetComponent<ParticleSystem>().Play();

        SoundMng.Instance.PlaySFX("ko_allstars");

        // Destroying the card
        LeanTween.delayedCall(koDuration - 1.0f, () => {

            // Destroy receives the SpriteRenderer, so only that component is removed and the
            // card's GameObject stays in the scene.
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
