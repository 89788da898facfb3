using UnityEngine;

namespace Talrora.Utils
{
    /// <summary>
    /// A value moving from a start value to an end value over Duration seconds of game time, shaped by an ease function.
    /// Value is read whenever needed; SetEndValue starts a new tween from the current value.
    /// </summary>
    public abstract class TweenValue<T>
    {
        /// <summary>Eased value between start and end at progress t (0..1).</summary>
        public delegate T EaseFunctionDelegate(T start, T end, float t);

        private T startValue;
        private T endValue;
        private float startTime;

        protected TweenValue()
        {
            EaseFunction = Linear;
        }

        public float Duration { get; set; }

        public EaseFunctionDelegate EaseFunction { get; set; }

        public T EndValue
        {
            get { return endValue; }
        }

        public T Value
        {
            get
            {
                float elapsed = Time.time - startTime;

                if (Duration <= 0f || elapsed >= Duration)
                {
                    return endValue;
                }

                return EaseFunction(startValue, endValue, Mathf.Clamp01(elapsed / Duration));
            }
        }

        /// <summary>Starts tweening to <paramref name="value"/>; with <paramref name="setStart"/> the value jumps there at once.</summary>
        public void SetEndValue(T value, bool setStart = false)
        {
            startValue = setStart ? value : Value;
            endValue = value;
            startTime = Time.time;
        }

        public T Linear(T start, T end, float t)
        {
            return Lerp(start, end, t);
        }

        public T EaseOutQuad(T start, T end, float t)
        {
            return Lerp(start, end, 1f - (1f - t) * (1f - t));
        }

        public T EastOutQrt(T start, T end, float t)
        {
            float inverse = 1f - t;
            return Lerp(start, end, 1f - inverse * inverse * inverse * inverse);
        }

        protected abstract T Lerp(T start, T end, float t);
    }
}
