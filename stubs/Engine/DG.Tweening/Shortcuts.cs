// Stand-in for DOTween's shortcut extension methods on Transform and RectTransform (DOScale, DOLocalMoveY,
// DOPunchScale/Position, DOBlendableLocalRotateBy, DOAnchorPos/X/Y): each makes a Tweener of this stand-in.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        internal static Tweener Float(object target, float d, Func<float> get, Action<float> set, float to) =>
            new Tweener(target, d, () => { float from = get(); return p => set(from + (to - from) * p); });
        internal static Tweener Vec2(object target, float d, Func<Vector2> get, Action<Vector2> set, Vector2 to) =>
            new Tweener(target, d, () => { var from = get(); return p => set(Vector2.LerpUnclamped(from, to, p)); });
        internal static Tweener Vec3(object target, float d, Func<Vector3> get, Action<Vector3> set, Vector3 to) =>
            new Tweener(target, d, () => { var from = get(); return p => set(Vector3.LerpUnclamped(from, to, p)); });
        internal static Tweener Col(object target, float d, Func<Color> get, Action<Color> set, Color to) =>
            new Tweener(target, d, () =>
            {
                var a = get();
                return p => set(new Color(a.r + (to.r - a.r) * p, a.g + (to.g - a.g) * p, a.b + (to.b - a.b) * p, a.a + (to.a - a.a) * p));
            });

        /// <summary>A punch: out towards start + punch and back, vibrating (vibrato half-waves) and fading to the start value.</summary>
        static Tweener Punch(object target, float d, Func<Vector3> get, Action<Vector3> set, Vector3 punch, int vibrato, float elasticity) =>
            new Tweener(target, d, () =>
            {
                var from = get();
                return p =>
                {
                    float wave = Mathf.Sin(p * Mathf.PI * Math.Max(vibrato, 1)) * (1f - p);
                    if (wave < 0f) wave *= Mathf.Clamp01(elasticity);
                    set(from + punch * wave);
                };
            }).SetEase(Ease.Linear);

        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration) => Vec3(t, duration, () => t.localScale, v => t.localScale = v, endValue);
        public static Tweener DOScale(this Transform t, float endValue, float duration) => t.DOScale(Vector3.one * endValue, duration);
        public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration, bool snapping = false) =>
            Float(t, duration, () => t.localPosition.y, v => { var p = t.localPosition; t.localPosition = new Vector3(p.x, Snap(v, snapping), p.z); }, endValue);

        public static Tweener DOPunchScale(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f) =>
            Punch(t, duration, () => t.localScale, v => t.localScale = v, punch, vibrato, elasticity);
        /// <summary>
        /// The snapping argument is ignored in this stub, unlike DOTween, where true rounds the
        /// tweened position values to whole numbers.
        /// </summary>
        public static Tweener DOPunchPosition(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false) =>
            Punch(t, duration, () => t.localPosition, v => t.localPosition = v, punch, vibrato, elasticity);

        /// <summary>Turns the local rotation by the given euler angles, adding only its own change each step (so other tweens can blend).</summary>
        public static Tweener DOBlendableLocalRotateBy(this Transform t, Vector3 byValue, float duration, RotateMode mode = RotateMode.Fast) =>
            new Tweener(t, duration, () =>
            {
                var done = Vector3.zero;
                return p =>
                {
                    var now = byValue * p;
                    t.localRotation = t.localRotation * Quaternion.Euler(now - done);
                    done = now;
                };
            });

        public static Tweener DOAnchorPos(this RectTransform t, Vector2 endValue, float duration, bool snapping = false) =>
            Vec2(t, duration, () => t.anchoredPosition, v => t.anchoredPosition = snapping ? new Vector2(Mathf.Round(v.x), Mathf.Round(v.y)) : v, endValue);
        public static Tweener DOAnchorPosX(this RectTransform t, float endValue, float duration, bool snapping = false) =>
            Float(t, duration, () => t.anchoredPosition.x, v => t.anchoredPosition = new Vector2(Snap(v, snapping), t.anchoredPosition.y), endValue);
        public static Tweener DOAnchorPosY(this RectTransform t, float endValue, float duration, bool snapping = false) =>
            Float(t, duration, () => t.anchoredPosition.y, v => t.anchoredPosition = new Vector2(t.anchoredPosition.x, Snap(v, snapping)), endValue);

        static float Snap(float v, bool snapping) => snapping ? Mathf.Round(v) : v;
    }
}
