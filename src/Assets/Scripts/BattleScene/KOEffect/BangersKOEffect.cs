/*
 * Runs one knockout animation. The sound and particle system start together. 1.25 seconds before
 * koDuration ends, the card's renderer is destroyed and the hit side's life UI is given that
 * side's current Life. At koDuration the effect object is hidden.
 */
using UnityEngine;

/// <summary>
/// Custom KO Effect.
/// </summary>
public class BangersKOEffect : KOEffect {

    public override void ShowEffect(SpriteRenderer affectedCard, bool isTargetPlayer) {

        SoundMng.Instance.PlaySFX("ko_bangers_*");

        koGameObject.SetActive(true);
        koGameObject.GetComponent<ParticleSystem>().Play();

        // Destroying the card
        LeanTween.delayedCall(koDuration - 1.25f, () => {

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
