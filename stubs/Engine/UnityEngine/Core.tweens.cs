// Stand-in for Unity's AnimationCurve and Keyframe: a list of keys, evaluated linearly between them
// (used as a custom ease by the DOTween and LeanTween stand-ins).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys = new Keyframe[0];
        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }
        public int length => keys.Length;

        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0f;
            var k = new List<Keyframe>(keys);
            k.Sort((a, b) => a.time.CompareTo(b.time));
            if (time <= k[0].time) return k[0].value;
            for (int i = 1; i < k.Count; i++)
                if (time <= k[i].time)
                    return Mathf.Lerp(k[i - 1].value, k[i].value, Mathf.InverseLerp(k[i - 1].time, k[i].time, time));
            return k[k.Count - 1].value;
        }
    }
}
