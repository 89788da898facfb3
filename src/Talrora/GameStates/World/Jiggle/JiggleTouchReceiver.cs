/*
 * Receives jiggles and passes them to its responders through the proxy base class. On Start it
 * logs a warning when its layer is not one of JIGGLEABLE_LAYERS.
 */
using Talrora.Managers;
using Talrora.Utils;
using UnityEngine;

namespace Talrora.GameStates.World.Jiggle
{
    public class JiggleTouchReceiver : JiggleableMultiBehaviourProxy
    {

        public static readonly string[] JIGGLEABLE_LAYERS = new string[] { "Jiggleable" };
        private static readonly gs.log.Logger logger = gs.LoggerFactory.GetLogger<JiggleTouchReceiver>();

        private void Start()
        {
            // Verify that the object is on a jiggleable layer and issue a warning if not.
            int jiggleableLayerMask = LayerMask.GetMask(JIGGLEABLE_LAYERS);
            // Layer 8 sets bit 1<<8 = 256; a result of zero after the AND means the layer is not
            // in the mask.
            if (((1 << gameObject.layer) & jiggleableLayerMask) == 0)
            {
                logger.Warn("JiggleTouchReceiver attached to an object with a non-jiggleable layer; no jiggling will occur.");
            }
        }

    }

}
