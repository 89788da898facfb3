/*
 * Single-label tooltip whose text comes from a required localization id with optional
 * replacements; the label colour can be overridden from the data.
 */
namespace Talrora.UI.Tooltips
{
    using Core;
    using Talrora.Utils;
    using System.Collections.Generic;
    using TMPro;
    using UnityEngine;

    public class BodyTooltip : BaseTooltip
    {
        public const string ASSET_ID = "BodyTooltip";
        public const string LOC_ID = "loc_id";
        public const string LOC_REPLACEMENTS = "loc_replacements";
        public const string LABEL_COLOR = "label_color";
        [SerializeField]
        private TextMeshPro label;
        private string locId;
        private Dictionary<string, string> locReplacements;

        public override void Preshow()
        {
            base.Preshow();
            this.label.text = LocalizationUtils.Get(this.locId, this.locReplacements);
        }

        protected override bool ValidateAndCacheData()
        {
            if (!base.ValidateAndCacheData())
            {
                return false;
            }
            // An empty or missing id rejects the tooltip; replacements may be absent.
            if (!this.data.TryGet<string>("loc_id", out this.locId) || string.IsNullOrEmpty(this.locId))
            {
                return false;
            }
            this.data.TryGet<Dictionary<string, string>>("loc_replacements", out this.locReplacements);
            PropertyContainer.Property property = null;
            if (this.data.TryGetProperty("label_color", out property))
            {
                // The colour is applied during validation, before Preshow, and the value must be a
                // boxed Color.
                this.label.color = (Color)property.Value;
            }
            return true;
        }
    }
}
