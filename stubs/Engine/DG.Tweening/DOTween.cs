// Stand-in for DOTween (Demigiant): tweens and sequences, their settings and controls, stepped over game time
// once a frame from Runtime.OnFrame. A tween waits its delay, moves its value along the eased progress, then
// holds the end value and calls OnComplete; Kill stops it without that call. Tweens whose target object was
// destroyed stop. Runtime.OnReset clears them all. The LeanTween stand-in runs on the same tweens.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo, InCirc, OutCirc, InOutCirc,
        InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack, InBounce, OutBounce, InOutBounce
    }
    public enum LoopType { Restart, Yoyo, Incremental }
    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }
    public delegate void TweenCallback();

    /// <summary>The ease curves: each family's "In" form f(t); Out(t) = 1 - f(1 - t); InOut joins the two halves.</summary>
    internal static class EaseMath
    {
        public static float Evaluate(Ease ease, float t)
        {
            if (ease <= Ease.Linear) return t;
            int family = ((int)ease - 2) / 3, mode = ((int)ease - 2) % 3;
            if (mode == 0) return In(family, t);
            if (mode == 1) return 1f - In(family, 1f - t);
            return t < 0.5f ? In(family, 2f * t) / 2f : 1f - In(family, 2f - 2f * t) / 2f;
        }

        static float In(int family, float t)
        {
            const float back = 1.70158f;
            switch (family)
            {
                case 0: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
                case 1: return t * t;
                case 2: return t * t * t;
                case 3: return t * t * t * t;
                case 4: return t * t * t * t * t;
                case 5: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * t - 10f);
                case 6: return 1f - Mathf.Sqrt(Math.Max(0f, 1f - t * t));
                case 7: return t <= 0f ? 0f : t >= 1f ? 1f : -Mathf.Pow(2f, 10f * t - 10f) * Mathf.Sin((10f * t - 10.75f) * (2f * Mathf.PI / 3f));
                case 8: return (back + 1f) * t * t * t - back * t * t;
                default: return 1f - BounceOut(1f - t);
            }
        }

        static float BounceOut(float t)
        {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1f / d) return n * t * t;
            if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
            if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
            t -= 2.625f / d; return n * t * t + 0.984375f;
        }
    }

    public abstract class Tween
    {
        internal float duration, delay, elapsed;
        internal int loops = 1, bornFrame;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal Func<float, float> curve;
        internal bool playing = true, active = true, autoKill = true, complete, started;
        internal Sequence sequence;
        internal object target, id;
        internal TweenCallback onComplete;

        protected Tween(object target)
        {
            this.target = target;
            bornFrame = Time.frameCount;
            DOTween.running.Add(this);
        }

        internal float FullDuration => loops < 0 ? float.PositiveInfinity : duration * loops;
        internal bool TargetGone => target is UnityEngine.Object o && o == null;

        /// <summary>Shows the tween at a time from its start (delay excluded); calls OnComplete when the end is reached.</summary>
        internal void Goto(float pos)
        {
            if (TargetGone) return;
            started = true;
            float full = FullDuration, d = duration, time = Math.Max(pos, 0f);
            if (time > full) time = pos = full;
            if (d > 0f && !float.IsInfinity(d))
            {
                int loop = (int)(time / d);
                time -= loop * d;
                if (loops >= 0 && loop >= loops) { loop = loops - 1; time = d; }
                if (loopType == LoopType.Yoyo && loop % 2 == 1) time = d - time;
            }
            Render(time);
            bool end = pos >= full;
            if (end && !complete) { complete = true; onComplete?.Invoke(); }
            else if (!end) complete = false;
        }

        internal float Eased(float p) => curve != null ? curve(p) : EaseMath.Evaluate(ease, p);
        /// <summary>Shows the state at a time within one loop (0..duration).</summary>
        internal abstract void Render(float time);
        internal virtual void Rewind() => Goto(0f);

        internal void DoKill(bool completeFirst)
        {
            if (!active) return;
            if (completeFirst && !float.IsInfinity(FullDuration)) Goto(FullDuration);
            active = false;
            playing = false;
        }
    }

    /// <summary>A tween of one value: its start is read when it starts, then each step applies the eased progress.</summary>
    public class Tweener : Tween
    {
        readonly Func<Action<float>> startup;
        Action<float> apply;

        internal Tweener(object target, float duration, Func<Action<float>> startup) : base(target)
        {
            this.duration = duration;
            this.startup = startup;
        }

        internal override void Render(float time)
        {
            apply ??= startup();
            apply(Eased(duration > 0f ? time / duration : 1f));
        }
    }

    public sealed class Sequence : Tween
    {
        readonly List<(float at, Tween tween)> items = new List<(float, Tween)>();
        readonly List<(float at, TweenCallback cb)> callbacks = new List<(float, TweenCallback)>();
        float lastInsert, shown = -1f;

        internal Sequence() : base(null) { ease = Ease.Linear; }

        public Sequence Append(Tween t) => Insert(duration, t);
        public Sequence Join(Tween t) => Insert(lastInsert, t);
        public Sequence Insert(float atPosition, Tween t)
        {
            if (t == null) return this;
            DOTween.running.Remove(t);
            t.sequence = this;
            t.playing = false;
            items.Add((atPosition, t));
            lastInsert = atPosition;
            duration = Math.Max(duration, atPosition + t.delay + t.FullDuration);
            return this;
        }
        public Sequence AppendInterval(float interval) { duration += interval; return this; }
        public Sequence AppendCallback(TweenCallback callback) { callbacks.Add((duration, callback)); return this; }

        internal override void Render(float time)
        {
            float before = shown;
            shown = time;
            foreach (var (at, t) in items.ToArray())
            {
                float start = at + t.delay;
                if (time < start && !t.started) continue;
                if (!t.active) continue;
                t.Goto(time - start);
            }
            foreach (var (at, cb) in callbacks.ToArray())
                if (before < at && time >= at) cb?.Invoke();
        }

        internal override void Rewind()
        {
            for (int i = items.Count - 1; i >= 0; i--)
                if (items[i].tween.started) { items[i].tween.Rewind(); items[i].tween.started = false; }
            shown = -1f;
            complete = false;
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> running = new List<Tween>();

        static DOTween()
        {
            Runtime.OnFrame += Step;
            Runtime.OnReset += () => { foreach (var t in running.ToArray()) t.DoKill(false); running.Clear(); };
        }

        public static Sequence Sequence() => new Sequence();

        /// <summary>Stops and forgets every DOTween tween (no callbacks; LeanTween's own tweens go on).</summary>
        public static void Clear(bool destroy = false)
        {
            // The destroy argument is ignored in this stub, unlike DOTween, where true also
            // destroys DOTween's own GameObject and resets its settings.
            foreach (var t in running.ToArray()) if (!(t.id is LTDescr)) t.DoKill(false);
            running.RemoveAll(t => !t.active);
        }

        static void Step()
        {
            foreach (var t in running.ToArray())
            {
                if (!t.active || t.sequence != null) continue;
                if (t.TargetGone) { t.DoKill(false); continue; }
                if (!t.playing || t.bornFrame == Time.frameCount) continue;
                t.elapsed += Time.deltaTime;
                if (t.elapsed < t.delay) continue;
                Runtime.Safe(() => t.Goto(t.elapsed - t.delay));
                if (t.complete) { t.playing = false; if (t.autoKill) t.DoKill(false); }
            }
            running.RemoveAll(t => !t.active || t.sequence != null);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { if (t != null) { t.ease = ease; t.curve = null; } return t; }
        public static T SetEase<T>(this T t, AnimationCurve curve) where T : Tween
        {
            if (t != null) t.curve = curve == null || curve.length == 0 ? null : curve.Evaluate;
            return t;
        }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { if (t != null) t.loops = loops == 0 ? 1 : loops; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t != null) { t.SetLoops(loops); t.loopType = loopType; }
            return t;
        }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onComplete = action; return t; }
    }

    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween { if (t != null && t.active) t.playing = true; return t; }
        public static void Restart(this Tween t, bool includeDelay = true, float changeDelayTo = -1f)
        {
            if (t == null || !t.active) return;
            if (changeDelayTo >= 0f) t.delay = changeDelayTo;
            t.Rewind();
            t.elapsed = includeDelay ? 0f : t.delay;
            t.complete = false;
            t.playing = true;
        }
        public static void Kill(this Tween t, bool complete = false) => t?.DoKill(complete);
        public static bool IsPlaying(this Tween t) => t != null && t.active && t.playing && !t.complete;

        /// <summary>For a coroutine: waits until the tween is complete or killed.</summary>
        public static CustomYieldInstruction WaitForCompletion(this Tween t) => new WaitUntil(() => t == null || !t.active || t.complete);
    }
}

namespace DG.Tweening.Plugins { /// <summary>Namespace placeholder (src/ only names it in a using line).</summary>
    internal static class PluginsNamespace { } }
namespace DG.Tweening.Plugins.Core { internal static class CoreNamespace { } }
namespace DG.Tweening.Plugins.Core.PathCore { internal static class PathCoreNamespace { } }
namespace DG.Tweening.Plugins.Options { internal static class OptionsNamespace { } }
