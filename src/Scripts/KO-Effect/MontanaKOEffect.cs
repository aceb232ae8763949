/*
 * Shows the Montana knock-out: it turns on and plays the KO particles with their sound, removes
 * the card's renderer and the struck side's life partway through, then hides the effect object
 * once koDuration ends.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class MontanaKOEffect : KOEffect
{
    public override void ShowEffect(SpriteRenderer affectedCard, bool isTargetPlayer)
    {
        koGameObject.SetActive(true);
        koGameObject.GetComponent<ParticleSystem>().Play();
        SoundMng.Instance.PlaySFX("ko_montana");
        // With koDuration 3, the card and life are removed at 2 seconds, one second before the
        // effect is hidden.
        LeanTween.delayedCall(koDuration - 1f, () => {
            UnityEngine.Object.Destroy(affectedCard);
            if (isTargetPlayer)
                BattleScene.Instance.PlayerInBattleUI.RemoveLife(BattleMng.Instance.CurrentBattle.Player.Life);
            else
                BattleScene.Instance.OpponentInBattleUI.RemoveLife(BattleMng.Instance.CurrentBattle.Opponent.Life);
        });
        LeanTween.delayedCall(koDuration, () => {
            koGameObject.SetActive(false);
        });
    }
}
