/*
 * Extends the widget snapshot with a UILabel's font size, text, overflow method, alignment and
 * gradient. Widget settings are restored first and the label's own fields after.
 */
using System;
using UnityEngine;

namespace Talrora.UI.State
{
    [Serializable]
    public class UIStateDataUILabel : UIStateDataUIWidget
    {
        [SerializeField] private int fontSize;
        [SerializeField] private string text;
        /// <summary>
        /// The label's font itself is not stored, so every state keeps whatever font the label
        /// already has.
        /// </summary>
        [SerializeField] private UILabel.Overflow overflowMethod;

        [SerializeField] private NGUIText.Alignment alignment;
        [SerializeField] private bool applyGradient;
        [SerializeField] private Color gradientTop;
        [SerializeField] private Color gradientBottom;

        public override Type ComponentType
        {
            get
            {
                return typeof(UILabel);
            }
        }

        public override void StoreStateData(GameObject targetObject)
        {
            // The base captures widget anchors and size before the label fields are read.
            base.StoreStateData(targetObject);

            UILabel target          = targetObject.GetComponent<UILabel>();
            fontSize                = target.fontSize;
            text                    = target.text;
            overflowMethod          = target.overflowMethod;
            alignment               = target.alignment;
            applyGradient           = target.applyGradient;
            gradientTop             = target.gradientTop;
            gradientBottom          = target.gradientBottom;
        }

        public override void ApplyStateData(GameObject targetObject)
        {
            base.ApplyStateData(targetObject);

            UILabel target          = targetObject.GetComponent<UILabel>();
            target.fontSize         = fontSize;
            // Text is restored as stored, which overwrites any text set on the label since the
            // store.
            target.text             = text;
            target.overflowMethod   = overflowMethod;
            target.alignment        = alignment;
            target.applyGradient    = applyGradient;
            target.gradientTop      = gradientTop;
            target.gradientBottom   = gradientBottom;
        }
    }
}
