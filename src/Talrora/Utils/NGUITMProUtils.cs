/*
 * Calls ResetUIPanelMasking on each SetRenderQueue component under a UIPanel, including the
 * panel's own object. GetComponentsInChildren skips inactive objects by default, and a null panel
 * only logs a warning.
 */
using Core.Logging;
using Talrora.Rendering;
using UnityEngine;

namespace Talrora.Utils
{
    public static class NGUITMProUtils
    {
        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<DefaultLogger>();

        public static void ResetUIPanelMasking(UIPanel uiPanel)
        {
            if (uiPanel == null)
            {
                logger.Warn("NGUITMProUtils uiPanel is null!");
                return;
            }

            SetRenderQueue[] setRenderQueues = uiPanel.GetComponentsInChildren<SetRenderQueue>();

            for (int i = 0; i < setRenderQueues.Length; i++)
            {
                setRenderQueues[i].ResetUIPanelMasking();
            }
        }
    }
}
