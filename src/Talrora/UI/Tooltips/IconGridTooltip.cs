/*
 * Tooltip showing a localized header above a grid of icons built from a list of icon asset ids.
 * Validation hides the entry template, requires the header id and caches the optional icon list
 * and replacements. Preshow sizes the header, clones the template once per id under the grid, then
 * lays out the grid and table and resizes the content around them. Dispose destroys the clones.
 */
namespace Talrora.UI.Tooltips
{
    using Core;
    using Talrora.Utils;
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public class IconGridTooltip : BaseTooltip
    {
        public const string ASSET_ID = "IconGridTooltip";
        public const string HEADER_LOC_ID = "header_loc_id";
        public const string HEADER_LOC_REPLACEMENTS = "header_loc_replacements";
        public const string ICON_ASSET_KEY_LIST = "icon_asset_key_list";

        [Tooltip("Tooltip header lable"), Header("UI Variables"), SerializeField]
        private UILabel headerLabel;
        [SerializeField, Tooltip("Grid containing the icons")]
        private UIGrid iconGrid;
        [Tooltip("Contains the contents of the tooltip"), SerializeField]
        private UITable containerTable;
        [SerializeField, Tooltip("Resizes tooltip dynamically based on contents")]
        private EnvelopContent contentResizer;
        [SerializeField, Tooltip("Icon entry template")]
        private IconEntry iconEntryTemplate;
        private string headerLocId;
        private Dictionary<string, string> headerLocReplacements;
        private List<string> iconAssetIdList;
        private List<IconEntry> iconEntryList;

        public override void Preshow()
        {
            base.Preshow();
            this.headerLabel.text = LocalizationUtils.Get(this.headerLocId, this.headerLocReplacements);
            // Fits the header label to its new text before the table lays out around it.
            WidgetUtils.SizeLabelWidgetToText(ref this.headerLabel, false, true);
            // Clones are tracked here so Dispose can release and destroy them.
            this.iconEntryList = new List<IconEntry>();
            if (this.iconAssetIdList != null)
            {
                for (int i = 0; i < this.iconAssetIdList.Count; i++)
                {
                    string iconAssetId = this.iconAssetIdList[i];
                    // The clone starts inactive because validation deactivated the template, hence
                    // the SetActive below.
                    GameObject entryObject = UnityEngine.Object.Instantiate<GameObject>(this.iconEntryTemplate.gameObject);
                    // Passing false keeps the template's local layout instead of its world
                    // position.
                    entryObject.transform.SetParent(this.iconGrid.transform, false);
                    entryObject.SetActive(true);
                    IconEntry item = entryObject.GetComponent<IconEntry>();
                    item.Init();
                    item.LoadIcon(iconAssetId);
                    this.iconEntryList.Add(item);
                }
            }
            // Order matters: the grid places the icons, the table then stacks header and grid, and
            // the resizer fits around the result last.
            this.iconGrid.Reposition();
            this.containerTable.Reposition();
            this.contentResizer.Execute();
        }

        public override void Dispose()
        {
            base.Dispose();
            if (this.iconEntryList != null)
            {
                for (int i = 0; i < this.iconEntryList.Count; i++)
                {
                    IconEntry entry = this.iconEntryList[i];
                    entry.Dispose();
                    // Detached first because Destroy takes effect only at the end of the frame, so
                    // the clone leaves the grid's hierarchy at once.
                    entry.gameObject.transform.SetParent(null);
                    UnityEngine.Object.Destroy(entry.gameObject);
                }
                this.iconEntryList.Clear();
                this.iconEntryList = null;
            }
        }

        protected override bool ValidateAndCacheData()
        {
            if (!base.ValidateAndCacheData())
            {
                return false;
            }
            // Hides the template so only clones show; this runs even if the header check below
            // fails.
            this.iconEntryTemplate.gameObject.SetActive(false);
            if (!this.data.TryGet<string>("header_loc_id", out this.headerLocId) || string.IsNullOrEmpty(this.headerLocId))
            {
                return false;
            }
            this.data.TryGet<List<string>>("icon_asset_key_list", out this.iconAssetIdList);
            this.data.TryGet<Dictionary<string, string>>("header_loc_replacements", out this.headerLocReplacements);
            return true;
        }
    }
}
