/*
 * Tweens a Vector3 by giving TweenValue its interpolation, Vector3.Lerp.
 */
using UnityEngine;

namespace Talrora.Utils
{
    public class TweenVector : TweenValue<Vector3>
    {
        protected override Vector3 Lerp(Vector3 start, Vector3 end, float t)
        {
            return Vector3.Lerp(start, end, t);
        }
    }
}
