// Stand-in for the Unity UI Extensions plug-in (UnityEngine.UI.Extensions RangeSlider, Gradient2,
// UI_InfiniteScroll): they hold their values; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI.Extensions
{
    public class RangeSlider : Selectable
    {
        [Serializable] public class RangeSliderEvent : UnityEvent<float, float> { }
        float low, high;
        // the scene's range is absent: unbounded until set
        public float MinValue { get; set; } = float.NegativeInfinity;
        public float MaxValue { get; set; } = float.PositiveInfinity;
        public bool WholeNumbers { get; set; }
        public RangeSliderEvent OnValueChanged { get; set; } = new RangeSliderEvent();
        public float LowValue { get => low; set => SetValues(value, high, true); }
        public float HighValue { get => high; set => SetValues(low, value, true); }
        public void SetValueWithoutNotify(float lowValue, float highValue) => SetValues(lowValue, highValue, false);
        void SetValues(float l, float h, bool notify)
        {
            l = Mathf.Clamp(l, MinValue, MaxValue); h = Mathf.Clamp(h, MinValue, MaxValue);
            if (WholeNumbers) { l = Mathf.Round(l); h = Mathf.Round(h); }
            if (l == low && h == high) return;
            low = l; high = h;
            if (notify) OnValueChanged.Invoke(low, high);
        }
    }

    public class Gradient2 : UIBehaviour
    {
        public Gradient EffectGradient { get; set; } = new Gradient();
    }

    /// <summary>Recycles the children of a scroll view's content; Init takes them in, ClearItems forgets them.</summary>
    public class UI_InfiniteScroll : UIBehaviour
    {
        readonly List<RectTransform> items = new List<RectTransform>();
        public void Init()
        {
            items.Clear();
            var sr = GetComponent<ScrollRect>();
            var content = sr != null && sr.content != null ? sr.content : transform;
            foreach (Transform t in content) if (t is RectTransform rt) items.Add(rt);
        }
        public void ClearItems() => items.Clear();
    }
}
