using UnityEngine;

namespace Talrora.Rendering
{
    /// <summary>
    /// Puts a non-NGUI renderer (e.g. TextMeshPro text) in the NGUI draw order: its material's render queue is
    /// RelativeRenderQueue above the queue of RelativeWidget's material, or RenderQueueOverride when
    /// UseRenderQueueOverride is set. Re-applied when the values change or ResetUIPanelMasking is called.
    /// </summary>
    public class SetRenderQueue : MonoBehaviour
    {
        /// <summary>NGUI's first render queue for panels, used when the widget has no material.</summary>
        public const int UI_RENDER_QUEUE = 3000;

        [SerializeField] private UIWidget relativeWidget;
        [SerializeField] private int relativeRenderQueue = 1;
        [SerializeField] private bool useRenderQueueOverride;
        [SerializeField] private int renderQueueOverride = 3000;

        private int appliedRenderQueue = -1;

        public UIWidget RelativeWidget
        {
            get { return relativeWidget; }
            set { relativeWidget = value; appliedRenderQueue = -1; }
        }

        public int RelativeRenderQueue
        {
            get { return relativeRenderQueue; }
            set { relativeRenderQueue = value; appliedRenderQueue = -1; }
        }

        public bool UseRenderQueueOverride
        {
            get { return useRenderQueueOverride; }
            set { useRenderQueueOverride = value; appliedRenderQueue = -1; }
        }

        public int RenderQueueOverride
        {
            get { return renderQueueOverride; }
            set { renderQueueOverride = value; appliedRenderQueue = -1; }
        }

        /// <summary>Forgets the applied queue so that it is worked out and set again (after the panel's draw calls change).</summary>
        public void ResetUIPanelMasking()
        {
            appliedRenderQueue = -1;
            Apply();
        }

        private void LateUpdate()
        {
            Apply();
        }

        private void Apply()
        {
            int renderQueue = TargetRenderQueue();
            Renderer targetRenderer = GetComponent<Renderer>();

            if (renderQueue < 0 || targetRenderer == null || targetRenderer.sharedMaterial == null)
            {
                return;
            }

            if (renderQueue != appliedRenderQueue)
            {
                targetRenderer.sharedMaterial.renderQueue = renderQueue;
                appliedRenderQueue = renderQueue;
            }
        }

        private int TargetRenderQueue()
        {
            if (useRenderQueueOverride)
            {
                return renderQueueOverride;
            }

            if (relativeWidget == null)
            {
                return -1;
            }

            Material widgetMaterial = relativeWidget.material;
            return (widgetMaterial != null ? widgetMaterial.renderQueue : UI_RENDER_QUEUE) + relativeRenderQueue;
        }
    }
}
