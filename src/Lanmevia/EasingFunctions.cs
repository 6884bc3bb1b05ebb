using UnityEngine;

namespace Lanmevia
{
    /// <summary>
    /// Easing curves that interpolate from a start to an end value by t in 0..1.
    /// </summary>
    public static class EasingFunctions
    {
        public enum EaseFunction
        {
            Linear,
            EaseInCubic,
            EaseOutQuint,
            EaseInExpo,
            CubicEaseInOutLong
        }

        public static float Ease(float from, float to, float t, EaseFunction function)
        {
            return Mathf.LerpUnclamped(from, to, Evaluate(Mathf.Clamp01(t), function));
        }

        public static Vector3 Ease(this Vector3 from, Vector3 to, float t, EaseFunction function)
        {
            return Vector3.LerpUnclamped(from, to, Evaluate(Mathf.Clamp01(t), function));
        }

        private static float Evaluate(float t, EaseFunction function)
        {
            switch (function)
            {
                case EaseFunction.EaseInCubic:
                    return t * t * t;
                case EaseFunction.EaseOutQuint:
                    return 1f - Mathf.Pow(1f - t, 5f);
                case EaseFunction.EaseInExpo:
                    return t == 0f ? 0f : Mathf.Pow(2f, 10f * t - 10f);
                case EaseFunction.CubicEaseInOutLong:
                    // The middle of the curve is held longer than in a plain cubic ease in and out.
                    t = Mathf.SmoothStep(0f, 1f, t);
                    return t < 0.5f ? 4f * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 3f) / 2f;
                default:
                    return t;
            }
        }
    }
}
