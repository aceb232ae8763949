/*
 * Base for card knock-out effects: each subclass gets an inspector-set effect object and duration
 * and implements ShowEffect.
 */
using UnityEngine;
using UnityEngine.Rendering;

public abstract class KOEffect : MonoBehaviour
{
    [SerializeField] protected GameObject koGameObject;
    [SerializeField] protected float koDuration;

    public float KODuration => koDuration;

    public abstract void ShowEffect(SpriteRenderer affectedCard, bool isTargetPlayer);
}
