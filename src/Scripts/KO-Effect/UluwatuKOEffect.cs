using System;
using UnityEngine;
using UnityEngine.Rendering;

public class UluwatuKOEffect : KOEffect
{
    public override void ShowEffect(SpriteRenderer affectedCard, bool isTargetPlayer)
    {
        // Plays the sound and particles immediately. At koDuration minus 1.25 it destroys the card
        // renderer and updates that side's life display, and it hides the effect object at
        // koDuration.
        SoundMng.Instance.PlaySFX("ko_uluwatu");
        koGameObject.SetActive(true);
        koGameObject.GetComponent<ParticleSystem>().Play();
        LeanTween.delayedCall(koDuration - 1.25f, () => {
            UnityEngine.Object.Destroy(affectedCard);
            if (isTargetPlayer)
                BattleScene.Instance.PlayerInBattleUI.RemoveLife(BattleMng.Instance.CurrentBattle.Player.Life);
            else
                BattleScene.Instance.OpponentInBattleUI.RemoveLife(BattleMng.Instance.CurrentBattle.Opponent.Life);
        });
        // The effect object is only deactivated, so it can be shown again later.
        LeanTween.delayedCall(koDuration, () => {
            koGameObject.SetActive(false);
        });
    }
}
