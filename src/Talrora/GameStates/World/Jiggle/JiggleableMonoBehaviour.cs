using UnityEngine;

namespace Talrora.GameStates.World.Jiggle
{
    /// <summary>
    /// Abstract base class for components that can be triggered by JiggleTouchReceivers.
    /// </summary>
    public abstract class JiggleableMonoBehaviour : MonoBehaviour, IJiggleable
    {
        /// <summary>
        /// hit is nullable, so implementations must cope with having no raycast hit.
        /// </summary>
        public abstract void Jiggle(RaycastHit? hit);
    }
}
