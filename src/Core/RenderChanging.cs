/*
 * Sets global fog to EnableFog only while this camera renders, saving the previous setting before
 * rendering and restoring it afterward.
 */
using UnityEngine;

namespace Core
{
    public class FogChangingCamera : MonoBehaviour
    {
        bool initialFogState;
        public bool EnableFog = true;

        void OnPreRender()
        {
            initialFogState = RenderSettings.fog;

            RenderSettings.fog = EnableFog;
        }

        void OnPostRender()
        {
            RenderSettings.fog = initialFogState;
        }
    }
}
