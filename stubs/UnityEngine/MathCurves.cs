// Stand-in for the Unity engine: Keyframe, AnimationCurve, Gradient and its colour/alpha keys.
using System;
using System.Linq;

namespace UnityEngine
{
    public struct Keyframe
    {
        internal float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = 0f; outTangent = 0f; }
        internal Keyframe(float time, float value, float inTangent, float outTangent)
        { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    public class AnimationCurve
    {
        internal Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = (keys ?? new Keyframe[0]).OrderBy(k => k.time).ToArray(); }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float slope = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
        }

        // Cubic Hermite between keys using their tangents; held flat outside the first and last key.
        internal float Evaluate(float t)
        {
            if (keys.Length == 0) return 0f;
            if (t <= keys[0].time) return keys[0].value;
            var last = keys[keys.Length - 1];
            if (t >= last.time) return last.value;
            int i = 1;
            while (keys[i].time < t) i++;
            Keyframe a = keys[i - 1], b = keys[i];
            float dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            float s = (t - a.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * dt * a.outTangent
                 + (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * dt * b.inTangent;
        }
    }

    public struct GradientColorKey
    {
        internal Color color;
        internal float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        internal float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public class Gradient
    {
        internal GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        internal GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            if (colorKeys != null && colorKeys.Length > 0) this.colorKeys = colorKeys.OrderBy(k => k.time).ToArray();
            if (alphaKeys != null && alphaKeys.Length > 0) this.alphaKeys = alphaKeys.OrderBy(k => k.time).ToArray();
        }

        // Colour at time t (0..1), keys blended linearly.
        internal Color Evaluate(float t)
        {
            Color c = Blend(colorKeys, t, k => k.time, k => k.color, (x, y, f) => Color.Lerp(x, y, f));
            c.a = Blend(alphaKeys, t, k => k.time, k => k.alpha, (x, y, f) => x + (y - x) * f);
            return c;
        }

        static V Blend<K, V>(K[] keys, float t, Func<K, float> time, Func<K, V> val, Func<V, V, float, V> lerp)
        {
            if (t <= time(keys[0])) return val(keys[0]);
            for (int i = 1; i < keys.Length; i++)
            {
                if (t > time(keys[i])) continue;
                float span = time(keys[i]) - time(keys[i - 1]);
                return lerp(val(keys[i - 1]), val(keys[i]), span > 0f ? (t - time(keys[i - 1])) / span : 1f);
            }
            return val(keys[keys.Length - 1]);
        }
    }
}
