using UnityEngine;
using UnityEngine.UI;

namespace Talrora.UI.Popup
{
    /// <summary>
    /// Show Tween Alpha Example Data
    /// "type": "TweenAlphaTransition",
    ///   "from": 0,
    ///   "to": 1,
    ///   "duration": 0.3
    /// </summary>
    public class TweenAlphaTransition : BaseTransition
    {
        private TweenAlpha tweenAlpha = null;
        private EventDelegate onFinishedDelegate;

        public override void Begin()
        {
            // create the tween
            tweenAlpha = targetPopup.gameObject.AddComponent<TweenAlpha>();
            tweenAlpha.from = popupTransitionDef.From;
            tweenAlpha.to = popupTransitionDef.To;
            tweenAlpha.duration = popupTransitionDef.Duration;
            tweenAlpha.delay = popupTransitionDef.Delay;

            // add callback for when tween is complete
            onFinishedDelegate = new EventDelegate(OnTweenAlphaComplete);
            tweenAlpha.AddOnFinished(onFinishedDelegate);
        }

        private void OnTweenAlphaComplete()
        {
            // The listener is removed before Complete so this transition's callback cannot fire
            // again from the same tween.
            tweenAlpha.RemoveOnFinished(onFinishedDelegate);
            Complete();
        }
    }
}
