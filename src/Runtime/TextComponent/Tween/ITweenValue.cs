namespace TMPro
{
    /// <summary>
    /// Internal, so only this assembly can implement it. Progress is a fraction from 0 to 1, not
    /// seconds; duration holds the seconds.
    /// </summary>
    internal interface ITweenValue
    {
        /// <summary>
        /// Call to the tween to set its new progress value between 0.0 and 1.0.
        /// </summary>
        void TweenValue(float floatPercentage);

        /// <summary>
        /// Whether this tween ignores the time scale.
        /// </summary>
        bool ignoreTimeScale { get; }
        /// <summary>
        /// How long total time will this tween run before completion.
        /// </summary>
        float duration { get; }
        /// <summary>
        /// Determine if our target component is still valid or not. (IE: Owning gameobject is not destroyed, underlying value is null, etc.
        /// </summary>
        bool ValidTarget();
    }
}
