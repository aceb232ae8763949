using UnityEngine;
using UnityEngine.Rendering;

public class RiotsKOEffect : KOEffect
{
    public override void ShowEffect(SpriteRenderer affectedCard, bool isTargetPlayer)
    {
        // Plays a knock-out that squeezes the card instead of destroying it. Sound and particles
        // start at once, the card pinches slightly, then shrinks to zero width while being tinted
        // red. The life display updates at koDuration minus 1.25, and the effect hides at
        // koDuration.
        SoundMng.Instance.PlaySFX("ko_riots");
        koGameObject.SetActive(true);
        koGameObject.GetComponent<ParticleSystem>().Play();
        LeanTween.delayedCall(koDuration - 2.75f, () => {
            // The 95% width comes from the card's scale at the moment this fires and is reached in
            // 0.02 s.
            LeanTween.scaleX(affectedCard.gameObject, affectedCard.transform.localScale.x * 0.95f, 0.02f);
        });
        // With koDuration 4: the pinch comes at 1.25 s, the shrink runs from 1.5 s to 2.65 s, and
        // life updates at 2.75 s.
        LeanTween.delayedCall(koDuration - 2.5f, () => {
            LeanTween.scaleX(affectedCard.gameObject, affectedCard.transform.localScale.x * 0, 1.15f);
            TweenUtils.LerpSpriteRendererColor(affectedCard, Color.red, 0.5f);
        });
        LeanTween.delayedCall(koDuration - 1.25f, () => {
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
