/*
 * Animation helpers for UI and renderer values. The LeanTween methods read the current value at
 * call time as the start, hand the target's GameObject to LeanTween, and write each interpolated
 * value back through a closure. The DOTween methods first jump the target to a start or offset
 * position and then animate to the end. TweenLong runs a coroutine that counts a long in fixed
 * 0.05-second steps.
 */
using System;
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class TweenUtils
{
	public static LTDescr MoveAnchoredX(RectTransform rT, float endPosX, float duration)
	{
		return LeanTween.value( rT.gameObject, delegate(float value)
		{
			rT.anchoredPosition = new Vector2(value, rT.anchoredPosition.y);
		}, rT.anchoredPosition.x, endPosX, duration);
	}

	public static LTDescr MoveAnchoredY(RectTransform rT, float endPosY, float duration)
	{
		return LeanTween.value( rT.gameObject, delegate(float value)
		{
			rT.anchoredPosition = new Vector2(rT.anchoredPosition.x, value);
		}, rT.anchoredPosition.y, endPosY, duration);
	}
    public static LTDescr MoveAnchored(RectTransform rT, Vector2 newPos, float duration)
    {
        return LeanTween.value(rT.gameObject, delegate (Vector2 value)
        {
            rT.anchoredPosition = value;
        }, rT.anchoredPosition, newPos, duration);
    }

    public static LTDescr AlphaText(this TextMeshProUGUI text, float maxValue, float duration)
	{
		return LeanTween.value( text.gameObject, delegate(float value)
		{
			text.alpha = value;
		}, text.alpha, maxValue, duration);
	}

	public static LTDescr AlphaText(TextMeshPro text, float maxValue, float duration)
	{
		return LeanTween.value( text.gameObject, delegate(float value)
		{
			text.alpha = value;
		}, text.alpha, maxValue, duration);
	}

	public static LTDescr BlendShape(SkinnedMeshRenderer renderer, int shapeIndex, float to, float duration)
	{
		return LeanTween.value( renderer.gameObject, delegate(float value)
		{
			renderer.SetBlendShapeWeight(shapeIndex, value);
		}, renderer.GetBlendShapeWeight(shapeIndex), to, duration);
	}

	/// <summary>
	/// Reading and writing renderer.material gives the renderer its own material instance, so other
	/// renderers sharing the asset are not affected.
	/// </summary>
	public static LTDescr LerpMaterialProperty(Renderer renderer, string property, float to, float duration)
	{
		return LeanTween.value( renderer.gameObject, delegate(float value)
		{
			renderer.material.SetFloat(property, value);
		}, renderer.material.GetFloat(property), to, duration);
	}

	/// <summary>
	/// Both control points sit at the midpoint in x and y, with z set to (startZ + endZ -
	/// amplitude) / 2. From z 0 to z 0 with amplitude 4, the curve bends toward z -2.
	/// </summary>
	public static LTBezierPath GetBezierPath(Vector3 startPos, Vector3 endPos, float amplitude)
	{
		Vector3 vector = new Vector3((startPos.x + endPos.x) / 2f, (startPos.y + endPos.y) / 2f, (startPos.z + endPos.z - amplitude) / 2f);
		return new LTBezierPath(new Vector3[4] { startPos, vector, vector, endPos });
	}

	public static LTDescr LerpMaterialColor(Renderer renderer, int materialIndex, Color to, float duration)
	{
		return LeanTween.value( renderer.gameObject, delegate(Color value)
		{
			renderer.materials[materialIndex].color = value;
		}, renderer.materials[materialIndex].color, to, duration);
	}

	public static LTDescr LerpTextColor(TextMeshPro text, Color to, float duration)
	{
		return LeanTween.value( text.gameObject, delegate(Color value)
			{
				text.color = value;
			}, text.color, to, duration);
	}

	/// <summary>
	/// Keeps the current RGB and animates only alpha through LerpSpriteRendererColor.
	/// </summary>
	public static LTDescr AlphaSpriteRenderer(this SpriteRenderer sR, float alpha, float duration)
	{
		return LerpSpriteRendererColor(sR, new Color(sR.color.r, sR.color.g, sR.color.b, alpha), duration);
	}

	public static LTDescr LerpSpriteRendererColor(SpriteRenderer sR, Color to, float duration)
	{
		return LeanTween.value( sR.gameObject, delegate(Color value)
		{
			sR.color = value;
		}, sR.color, to, duration);
	}

	public static LTDescr LerpTextColorUI(TextMeshProUGUI text, Color to, float duration)
	{
		return LeanTween.value( text.gameObject, delegate(Color value)
		{
			text.color = value;
		}, text.color, to, duration);
	}

	public static LTDescr FillImg(Image img, float to, float duration)
	{
		return LeanTween.value( img.gameObject, delegate(float value)
		{
			img.fillAmount = value;
		}, img.fillAmount, to, duration);
	}

	/// <summary>
	/// The float value is truncated to int each frame, so the label shows whole numbers only.
	/// </summary>
	public static LTDescr CountFromTo(this TextMeshProUGUI text, int from, int to, float duration)
	{
		return LeanTween.value( text.gameObject, delegate(float value)
		{
			text.text = ((int)value).ToString();
		}, from, to, duration);
	}

	/// <summary>
	/// Changes the pivot without moving the rect on screen. The pivot delta is scaled by rect size
	/// and local scale, rotated, and subtracted from localPosition. Moving pivot x from 0.5 to 0 on
	/// an unscaled, unrotated 100-wide rect subtracts 50 from x.
	/// </summary>
	public static void SetPivot(RectTransform rectTransform, Vector2 pivot)
	{
		Vector3 vector = rectTransform.pivot - pivot;
		vector.Scale(rectTransform.rect.size);
		vector.Scale(rectTransform.localScale);
		vector = rectTransform.rotation * vector;
		rectTransform.pivot = pivot;
		rectTransform.localPosition -= vector;
	}

	/// <summary>
	/// Jumps the rect one width away and slides it back to where it was: with leftSide, x 0 and
	/// width 200, it starts at -200 and ends at 0. The speed argument is the DOTween duration.
	/// </summary>
	public static Tweener MoveAnchorXByWidth(RectTransform rectTransform, float speed, bool leftSide = true, Ease ease = Ease.OutQuad)
	{
		rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x + rectTransform.rect.width * (leftSide ? (-1) : 1), rectTransform.anchoredPosition.y);
		return rectTransform.DOAnchorPosX(rectTransform.anchoredPosition.x + rectTransform.rect.width * (leftSide ? 1 : (-1)), speed).SetEase(ease);
	}

	/// <summary>
	/// Mirror on y: with top it starts one height above and moves down to its original y.
	/// </summary>
	public static Tweener MoveAnchorYByHeight(RectTransform rectTransform, float speed, bool top = true, Ease ease = Ease.OutQuad)
	{
		rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, rectTransform.anchoredPosition.y + rectTransform.rect.height * (top ? 1 : (-1)));
		return rectTransform.DOAnchorPosY(rectTransform.anchoredPosition.y + rectTransform.rect.height * (top ? (-1) : 1), speed).SetEase(ease);
	}

	/// <summary>
	/// Sets the start position at once, before the tween runs, then animates to the end value.
	/// </summary>
	public static Tweener MoveAnchorX(RectTransform rectTransform, float startValue, float endValue, float speed, Ease ease = Ease.OutQuad)
	{
		rectTransform.anchoredPosition = new Vector2(startValue, rectTransform.anchoredPosition.y);
		return rectTransform.DOAnchorPosX(endValue, speed).SetEase(ease);
	}

	public static Tweener MoveAnchorY(RectTransform rectTransform, float startValue, float endValue, float speed, Ease ease = Ease.OutQuad)
	{
		rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, startValue);
		return rectTransform.DOAnchorPosY(endValue, speed).SetEase(ease);
	}

	public static Tweener MoveAnchor(RectTransform rectTransform, Vector2 startValue, Vector2 endValue, float speed, Ease ease = Ease.OutQuad)
	{
		rectTransform.anchoredPosition = startValue;
		return rectTransform.DOAnchorPos(endValue, speed).SetEase(ease);
	}

	public static Tweener Scale(Transform transform, Vector3 from, Vector3 to, float speed, Ease ease = Ease.OutQuad)
	{
		transform.localScale = from;
		return ShortcutExtensions.DOScale(transform, to, speed).SetEase(ease);
	}

	/// <summary>
	/// Equal values skip the coroutine and call onComplete directly, with no onUpdate. When the
	/// distance is smaller than the number of 0.05-second steps, duration shrinks to 0.05 seconds
	/// per unit so each step moves at least one: 0 to 10 over 1 second becomes 0.5 seconds, ten
	/// steps of 1.
	/// </summary>
	public static void TweenLong(long from, long to, float duration, Action<long> onUpdate, Action onComplete)
	{
		if (from != to)
		{
			if (Mathf.Abs(to - from) < duration / 0.05f)
			{
				duration = Mathf.Abs(to - from) * 0.05f;
			}
			Coroutines.FreeStart(TweenUtils.OnTweenLong(from, to, duration, onUpdate, onComplete));
		}
		else if (onComplete != null)
		{
			onComplete();
		}
	}

    /// <summary>
    /// Step size is rounded away from zero, so the running total reaches or passes the target and
    /// is clamped to it. For example, 0 to 50 over 1 second gives 20 steps of 3, and the 17th
    /// update reports 50 instead of 51 and ends the loop. A clamped finish calls onComplete at
    /// once; an exact finish waits one more 0.05 seconds.
    /// </summary>
    private static IEnumerator OnTweenLong(long from, long to, float duration, Action<long> onUpdate, Action onComplete)
    {
        int stepNumber = (int)(duration / 0.05f);
        long step = to > from ? Mathf.CeilToInt(((float)to - (float)from) / stepNumber) : Mathf.FloorToInt(((float)to - (float)from) / stepNumber);
        long value = from;
        for (int i = 0; i < stepNumber; i++)
        {
            value += step;
            if (to < from && value < to)
            {
                value = to;
                if (onUpdate != null)
                {
                    onUpdate(value);
                }
                break;
            }
            if (to > from && value > to)
            {
                value = to;
                if (onUpdate != null)
                {
                    onUpdate(value);
                }
                break;
            }
            if (onUpdate != null)
            {
                onUpdate(value);
            }
            yield return new WaitForSeconds(0.05f);
        }
        if (onComplete != null)
        {
            onComplete();
        }
        yield break;
    }
}
