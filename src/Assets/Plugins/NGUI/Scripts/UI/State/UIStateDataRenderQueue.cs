/*
 * Snapshots and restores the four settings of a SetRenderQueue component: the relative widget and
 * relative render queue, plus the override flag with its override value.
 */
using System;

using Talrora.Rendering;
using UnityEngine;

namespace Talrora.UI.State
{
    [Serializable]
    public class UIStateDataRenderQueue : UIStateData
    {
        [SerializeField] private UIWidget relativeWidget;
        [SerializeField] private int relativeRenderQueue;
        [SerializeField] private bool useRenderQueueOverride;
        [SerializeField] private int renderQueueOverride;

        public override Type ComponentType
        {
            get
            {
                return typeof(SetRenderQueue);
            }
        }

        /// <summary>
        /// Expects the component to be on the object; UIStateDataMembers calls this only after
        /// finding a SetRenderQueue among the object's component types.
        /// </summary>
        public override void StoreStateData(GameObject targetObject)
        {
            SetRenderQueue target = targetObject.GetComponent<SetRenderQueue>();

            relativeWidget          = target.RelativeWidget;
            relativeRenderQueue     = target.RelativeRenderQueue;
            useRenderQueueOverride  = target.UseRenderQueueOverride;
            renderQueueOverride     = target.RenderQueueOverride;
        }

        /// <summary>
        /// The component is looked up again on the object passed in, which must still carry a
        /// SetRenderQueue.
        /// </summary>
        public override void ApplyStateData(GameObject targetObject)
        {
            SetRenderQueue target = targetObject.GetComponent<SetRenderQueue>();

            target.RelativeWidget           = relativeWidget;
            target.RelativeRenderQueue      = relativeRenderQueue;
            target.UseRenderQueueOverride   = useRenderQueueOverride;
            target.RenderQueueOverride      = renderQueueOverride;
        }
    }
}
