using System;

namespace Talrora.UI.Popup
{
    /// <summary>
    /// Class responsible for animating a popup
    /// 
    /// All transitions have the following steps:
    /// 1. Init(popup, def) - Passed the popup and the transition definition data.
    /// 2. Begin() - Kick off the transition
    /// 3. Complete() - Call this at the end of the Begin() call to let the popup know we're done.
    /// </summary>
    public abstract class BaseTransition
    {
        protected PopupTransitionDef popupTransitionDef;
        protected BasePopup targetPopup;

        private System.Action onCompleteCallback;

        public virtual void Init(BasePopup targetPopup, PopupTransitionDef popupTransitionDef, Action onCompleteCallback)
        {
            this.targetPopup = targetPopup;
            this.popupTransitionDef = popupTransitionDef;
            this.onCompleteCallback = onCompleteCallback;
        }

        public abstract void Begin();

        /// <summary>
        /// Complete is the only path to the callback passed to Init. A transition that never calls
        /// it leaves the popup waiting. A null callback is skipped.
        /// </summary>
        protected virtual void Complete()
        {
            if (onCompleteCallback != null)
            {
                onCompleteCallback();
            }
        }
    }
}
