// Stand-in for the Unity engine: Mathf, the seeded Random and AnimationCurve.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Scalar helpers under Unity's Mathf names, whose shorter SmoothDamp overloads read
    /// Time.deltaTime. A Random class draws every value from one shared System.Random, and an
    /// AnimationCurve keeps its keys sorted by time.
    /// </summary>
    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Infinity = float.PositiveInfinity;

        public static float Abs(float f) { return Math.Abs(f); }
        public static float Cos(float f) { return (float)Math.Cos(f); }
        public static float Sin(float f) { return (float)Math.Sin(f); }
        public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
        public static float Log10(float f) { return (float)Math.Log10(f); }
        public static float Max(float a, float b) { return a > b ? a : b; }
        public static int Max(int a, int b) { return a > b ? a : b; }
        public static int FloorToInt(float f) { return (int)Math.Floor(f); }
        public static int RoundToInt(float f) { return (int)Math.Round(f); }

        public static float Clamp(float v, float min, float max) { return v < min ? min : (v > max ? max : v); }
        internal static float Clamp01(float v) { return Clamp(v, 0, 1); }

        public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }

        public static bool Approximately(float a, float b)
        {
            return Math.Abs(b - a) < Math.Max(1e-6f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8);
        }

        public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime)
        {
            return SmoothDamp(current, target, ref currentVelocity, smoothTime, Infinity, Time.deltaTime);
        }

        public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime, float maxSpeed)
        {
            return SmoothDamp(current, target, ref currentVelocity, smoothTime, maxSpeed, Time.deltaTime);
        }

        /// Critically damped spring towards target (exponential approximated by its Taylor terms),
        /// the change limited to maxSpeed * smoothTime, never passing the target.
        public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime, float maxSpeed, float deltaTime)
        {
            smoothTime = Math.Max(0.0001f, smoothTime);
            float omega = 2f / smoothTime;
            float x = omega * deltaTime;
            float decay = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);
            float goal = target;
            float maxChange = maxSpeed * smoothTime;
            float change = Clamp(current - target, -maxChange, maxChange);
            target = current - change;
            float temp = (currentVelocity + omega * change) * deltaTime;
            currentVelocity = (currentVelocity - omega * temp) * decay;
            float result = target + (change + temp) * decay;
            if ((goal - current > 0f) == (result > goal))
            {
                result = goal;
                currentVelocity = 0f;
            }
            return result;
        }
    }

    /// Random numbers from a System.Random the host seeds, so runs repeat.
    public static class Random
    {
        internal static System.Random rng = new System.Random(0);

        /// <summary>
        /// NextDouble never returns 1, so this lies in [0, 1), while Unity's Random.value can also
        /// return 1.
        /// </summary>
        public static float value { get { return (float)rng.NextDouble(); } }

        public static int Range(int min, int max) { return max <= min ? min : rng.Next(min, max); }

        public static Vector2 insideUnitCircle
        {
            get
            {
                double r = Math.Sqrt(rng.NextDouble()), a = rng.NextDouble() * 2 * Math.PI;
                return new Vector2((float)(r * Math.Cos(a)), (float)(r * Math.Sin(a)));
            }
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 v = new Vector3((float)(rng.NextDouble() * 2 - 1), (float)(rng.NextDouble() * 2 - 1), (float)(rng.NextDouble() * 2 - 1));
                    if (v.sqrMagnitude <= 1f) return v;
                }
            }
        }
    }

    /// Keys joined by straight lines, clamped at the ends.
    public class AnimationCurve
    {
        readonly List<KeyValuePair<float, float>> keys = new List<KeyValuePair<float, float>>();

        /// Host side: keys as (time, value) pairs.
        public AnimationCurve(params (float time, float value)[] timeValuePairs)
        {
            foreach (var k in timeValuePairs) keys.Add(new KeyValuePair<float, float>(k.time, k.value));
            keys.Sort((a, b) => a.Key.CompareTo(b.Key));
        }

        public float Evaluate(float t)
        {
            if (keys.Count == 0) return 0;
            if (t <= keys[0].Key) return keys[0].Value;
            for (int i = 1; i < keys.Count; i++)
            {
                if (t <= keys[i].Key)
                {
                    var a = keys[i - 1]; var b = keys[i];
                    float span = b.Key - a.Key;
                    return span <= 0 ? b.Value : a.Value + (b.Value - a.Value) * (t - a.Key) / span;
                }
            }
            return keys[keys.Count - 1].Value;
        }
    }
}
