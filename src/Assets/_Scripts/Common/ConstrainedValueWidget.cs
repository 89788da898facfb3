/*
 * Abstract MonoBehaviour base exposing a current value, a maximum and an ignore-max flag.
 */
using UnityEngine;

namespace Talrora.GameStates.World
{
    public abstract class ConstrainedValueWidget : MonoBehaviour
    {
        public abstract long CurrentValue { get; set; }

        public abstract long MaxValue { get; set; }

        public virtual bool IgnoreMax { get; set; }
    }
}
