/*
 * Two-label tooltip with a required header localization id and an optional body id, each with an
 * optional replacement map, plus an optional body colour. Validation caches these keys and applies
 * the colour. Preshow localizes both labels and hides the body when its text comes out empty.
 */
namespace Talrora.UI.Tooltips
{
    using Core;
    using Talrora.Utils;
    using System.Collections.Generic;
    using TMPro;
    using UnityEngine;

    public class HeaderBodyTooltip : BaseTooltip
    {
        public const string ASSET_ID = "HeaderBodyTooltip";
        public const string HEADER_LOC_ID = "header_loc_id";
        public const string BODY_LOC_ID = "body_loc_id";
        public const string HEADER_LOC_REPLACEMENTS = "header_loc_replacements";
        public const string BODY_LOC_REPLACEMENTS = "body_loc_replacements";
        public const string BODY_LABEL_COLOR = "body_label_color";
        [SerializeField]
        private TextMeshPro headerLabel;
        [SerializeField]
        private TextMeshPro bodyLabel;
        private string headerLocId;
        private string bodyLocId;
        private Dictionary<string, string> headerLocReplacements;
        private Dictionary<string, string> bodyLocReplacements;

        public override void Preshow()
        {
            base.Preshow();
            this.headerLabel.text = LocalizationUtils.Get(this.headerLocId, this.headerLocReplacements);
            this.bodyLabel.text = LocalizationUtils.Get(this.bodyLocId, this.bodyLocReplacements);
            // Hides the body label when it resolves empty; nothing in this class activates it
            // again.
            if (string.IsNullOrEmpty(this.bodyLabel.text))
            {
                this.bodyLabel.gameObject.SetActive(false);
            }
        }

        protected override bool ValidateAndCacheData()
        {
            if (!base.ValidateAndCacheData())
            {
                return false;
            }
            if (!this.data.TryGet<string>("header_loc_id", out this.headerLocId) || string.IsNullOrEmpty(this.headerLocId))
            {
                return false;
            }
            // Optional; when absent, the text LocalizationUtils.Get returns for it decides whether
            // the body is hidden.
            this.data.TryGet<string>("body_loc_id", out this.bodyLocId);
            this.data.TryGet<Dictionary<string, string>>("header_loc_replacements", out this.headerLocReplacements);
            this.data.TryGet<Dictionary<string, string>>("body_loc_replacements", out this.bodyLocReplacements);
            PropertyContainer.Property property = null;
            if (this.data.TryGetProperty("body_label_color", out property))
            {
                // Applied at validation time; the value must be a boxed Color.
                this.bodyLabel.color = (Color)property.Value;
            }
            return true;
        }
    }
}
