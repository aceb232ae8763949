// Stand-in for LeanTween (Dented Pixel): the global LeanTween class, LTDescr, LeanTweenType and LTBezierPath.
// Each LTDescr drives a Tweener of the DOTween stand-in (so it runs over game time from Runtime.OnFrame, stops
// when its GameObject is destroyed and is cleared on Runtime.OnReset). Ease is linear unless set; delayedCall is
// a tween that only waits and then calls back; cancel stops without the completion callback unless asked.
using System;
using System.Linq;
using DG.Tweening;
using UnityEngine;

public enum LeanTweenType
{
    notUsed, linear, easeOutQuad, easeInQuad, easeInOutQuad, easeInCubic, easeOutCubic, easeInOutCubic, easeInQuart, easeOutQuart,
    easeInOutQuart, easeInQuint, easeOutQuint, easeInOutQuint, easeInSine, easeOutSine, easeInOutSine, easeInExpo, easeOutExpo,
    easeInOutExpo, easeInCirc, easeOutCirc, easeInOutCirc, easeInBounce, easeOutBounce, easeInOutBounce, easeInBack, easeOutBack,
    easeInOutBack, easeInElastic, easeOutElastic, easeInOutElastic
}

public class LTDescr
{
    static int lastId;
    internal readonly Tweener tween;
    internal readonly GameObject gameObject;
    public int uniqueId { get; }
    public int id => uniqueId;

    internal LTDescr(GameObject go, float time, Func<Action<float>> startup)
    {
        gameObject = go;
        uniqueId = ++lastId;
        tween = new Tweener(go, time, startup);
        tween.id = this;
        tween.ease = Ease.Linear;
    }

    public LTDescr setEase(LeanTweenType type)
    {
        var name = type.ToString();
        tween.SetEase(name.StartsWith("ease") && Enum.TryParse(name.Substring(4), out Ease e) ? e : Ease.Linear);
        return this;
    }
    public LTDescr setEase(AnimationCurve curve) { tween.SetEase(curve); return this; }
    public LTDescr setDelay(float delay) { tween.delay = delay; return this; }
    public LTDescr setOnComplete(Action onComplete) { tween.onComplete = onComplete == null ? null : new TweenCallback(onComplete); return this; }
    /// <summary>Goes to the end value and back; loops = number of round trips (none or 0: forever).</summary>
    public LTDescr setLoopPingPong(int loops = -1) { tween.SetLoops(loops <= 0 ? -1 : loops * 2, LoopType.Yoyo); return this; }
}

/// <summary>A cubic Bezier path through groups of four points (start, control, control, end).</summary>
public class LTBezierPath
{
    public Vector3[] pts;
    public LTBezierPath(Vector3[] pts) { this.pts = pts; }

    public Vector3 point(float ratio)
    {
        // Each curve gets an equal share of the ratio: with 8 points, a ratio of 0.6 gives i = 1
        // and t = 0.2. LeanTween instead shares the ratio out by the curves' approximate lengths.
        int curves = Math.Max(pts.Length / 4, 1);
        int i = Math.Min((int)(Mathf.Clamp01(ratio) * curves), curves - 1);
        float t = Mathf.Clamp01(ratio) * curves - i, u = 1f - t;
        // Here pts[i*4+1] is weighted as the control next to the start. LeanTween reads each group
        // as start, end control, start control, end, so there the second point pulls toward the
        // end.
        Vector3 a = pts[i * 4], b = pts[i * 4 + 1], c = pts[i * 4 + 2], d = pts[i * 4 + 3];
        return a * (u * u * u) + b * (3f * u * u * t) + c * (3f * u * t * t) + d * (t * t * t);
    }
}

public static partial class LeanTween
{
    static LTDescr Float(GameObject go, float time, Func<float> get, Action<float> set, float to) =>
        new LTDescr(go, time, () => { float from = get(); return p => set(from + (to - from) * p); });
    static LTDescr Vec3(GameObject go, float time, Func<Vector3> get, Action<Vector3> set, Vector3 to) =>
        new LTDescr(go, time, () => { var from = get(); return p => set(Vector3.LerpUnclamped(from, to, p)); });
    internal static LTDescr Col(GameObject go, float time, Func<Color> get, Action<Color> set, Color to) =>
        new LTDescr(go, time, () =>
        {
            var a = get();
            return p => set(new Color(a.r + (to.r - a.r) * p, a.g + (to.g - a.g) * p, a.b + (to.b - a.b) * p, a.a + (to.a - a.a) * p));
        });
    /// <summary>Turns by an angle around an axis, adding only its own change each step.</summary>
    static LTDescr Around(GameObject go, Vector3 axis, float add, float time, bool local) =>
        new LTDescr(go, time, () =>
        {
            var t = go.transform;
            float done = 0f;
            return p =>
            {
                var q = Quaternion.AngleAxis(add * p - done, axis);
                if (local) t.localRotation = t.localRotation * q; else t.rotation = q * t.rotation;
                done = add * p;
            };
        });

    public static LTDescr delayedCall(float delayTime, Action callback) => delayedCall(null, delayTime, callback);
    public static LTDescr delayedCall(GameObject gameObject, float delayTime, Action callback) =>
        new LTDescr(gameObject, delayTime, () => p => { }).setOnComplete(callback);

    public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time) =>
        new LTDescr(gameObject, time, () => p => callOnUpdate(from + (to - from) * p));
    public static LTDescr value(GameObject gameObject, Action<Vector2> callOnUpdate, Vector2 from, Vector2 to, float time) =>
        new LTDescr(gameObject, time, () => p => callOnUpdate(Vector2.LerpUnclamped(from, to, p)));
    public static LTDescr value(GameObject gameObject, Action<Color> callOnUpdate, Color from, Color to, float time) =>
        Col(gameObject, time, () => from, callOnUpdate, to);

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time) =>
        Vec3(gameObject, time, () => gameObject.transform.localScale, v => gameObject.transform.localScale = v, to);
    public static LTDescr scaleX(GameObject gameObject, float to, float time) =>
        Float(gameObject, time, () => gameObject.transform.localScale.x, v => { var t = gameObject.transform; t.localScale = new Vector3(v, t.localScale.y, t.localScale.z); }, to);
    public static LTDescr scaleY(GameObject gameObject, float to, float time) =>
        Float(gameObject, time, () => gameObject.transform.localScale.y, v => { var t = gameObject.transform; t.localScale = new Vector3(t.localScale.x, v, t.localScale.z); }, to);

    public static LTDescr move(GameObject gameObject, Vector3 to, float time) =>
        Vec3(gameObject, time, () => gameObject.transform.position, v => gameObject.transform.position = v, to);
    public static LTDescr moveX(GameObject gameObject, float to, float time) =>
        Float(gameObject, time, () => gameObject.transform.position.x, v => { var t = gameObject.transform; t.position = new Vector3(v, t.position.y, t.position.z); }, to);
    public static LTDescr moveZ(GameObject gameObject, float to, float time) =>
        Float(gameObject, time, () => gameObject.transform.position.z, v => { var t = gameObject.transform; t.position = new Vector3(t.position.x, t.position.y, v); }, to);
    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time) =>
        Vec3(gameObject, time, () => gameObject.transform.localPosition, v => gameObject.transform.localPosition = v, to);
    public static LTDescr moveLocalX(GameObject gameObject, float to, float time) =>
        Float(gameObject, time, () => gameObject.transform.localPosition.x, v => { var t = gameObject.transform; t.localPosition = new Vector3(v, t.localPosition.y, t.localPosition.z); }, to);
    public static LTDescr moveLocalY(GameObject gameObject, float to, float time) =>
        Float(gameObject, time, () => gameObject.transform.localPosition.y, v => { var t = gameObject.transform; t.localPosition = new Vector3(t.localPosition.x, v, t.localPosition.z); }, to);
    public static LTDescr moveLocalZ(GameObject gameObject, float to, float time) =>
        Float(gameObject, time, () => gameObject.transform.localPosition.z, v => { var t = gameObject.transform; t.localPosition = new Vector3(t.localPosition.x, t.localPosition.y, v); }, to);

    public static LTDescr rotate(GameObject gameObject, Vector3 to, float time) =>
        Vec3(gameObject, time, () => gameObject.transform.eulerAngles, v => gameObject.transform.eulerAngles = v, to);
    public static LTDescr rotateLocal(GameObject gameObject, Vector3 to, float time) =>
        Vec3(gameObject, time, () => gameObject.transform.localEulerAngles, v => gameObject.transform.localEulerAngles = v, to);
    public static LTDescr rotateZ(GameObject gameObject, float to, float time) =>
        Float(gameObject, time, () => gameObject.transform.localEulerAngles.z, v => { var e = gameObject.transform.localEulerAngles; gameObject.transform.localEulerAngles = new Vector3(e.x, e.y, v); }, to);
    public static LTDescr rotateAround(GameObject gameObject, Vector3 axis, float add, float time) => Around(gameObject, axis, add, time, false);
    public static LTDescr rotateAroundLocal(GameObject gameObject, Vector3 axis, float add, float time) => Around(gameObject, axis, add, time, true);

    static Tween[] Running() => DOTween.running.Where(t => t.active && t.id is LTDescr).ToArray();

    public static void cancel(GameObject gameObject) => cancel(gameObject, false);
    public static void cancel(GameObject gameObject, bool callOnComplete)
    {
        if (ReferenceEquals(gameObject, null)) return;
        foreach (var t in Running()) if (((LTDescr)t.id).gameObject == (object)gameObject) t.Kill(callOnComplete);
    }
    public static void cancel(RectTransform rectTransform) => cancel(rectTransform == null ? null : rectTransform.gameObject);
    public static void cancel(int uniqueId) => cancel(uniqueId, false);
    public static void cancel(int uniqueId, bool callOnComplete)
    {
        foreach (var t in Running()) if (((LTDescr)t.id).uniqueId == uniqueId) t.Kill(callOnComplete);
    }

    public static bool isTweening(GameObject gameObject) =>
        !ReferenceEquals(gameObject, null) && Running().Any(t => ((LTDescr)t.id).gameObject == (object)gameObject);
}
