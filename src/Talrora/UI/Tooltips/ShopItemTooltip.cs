/*
 * Shows a tooltip whose header and body text come from localization ids passed in the tooltip
 * data. ValidateAndCacheData must pass before Preshow, because it caches both ids and the shop
 * item definition, and it refuses unless both labels are assigned.
 */
using gs;
using gs.data;

using UnityEngine;

using TMPro;

using Talrora.DataModel;

using Talrora.Managers;
using Talrora.Utils;

namespace Talrora.UI.Tooltips
{
    public class ShopItemTooltip : BaseTooltip
    {
        [SerializeField] protected TextMeshPro headerLabel;
        [SerializeField] private TextMeshPro bodyLabel;

        public const string HEADER_LOC_ID = "header_loc_id";
        public const string BODY_LOC_ID = "body_loc_id";

        protected string headerLocId;
        protected string bodyLocId;
        protected ShopItemDef shopItemDef;

        public override void Preshow() {
            base.Preshow ();

            headerLabel.text = LocalizationUtils.Get (headerLocId);
            bodyLabel.text = LocalizationUtils.Get (bodyLocId);
        }

        protected override bool ValidateAndCacheData ()
        {
            if (!base.ValidateAndCacheData ())
            {
                return false;
            }

            if (headerLabel == null)
            {
                return false;
            }

            if (bodyLabel == null)
            {
                return false;
            }

            // An empty id fails just like an absent one.
            if (!data.TryGet<string>(HEADER_LOC_ID, out headerLocId) || string.IsNullOrEmpty(headerLocId)) {
                return false;
            }

            if (!data.TryGet<string>(BODY_LOC_ID, out bodyLocId) || string.IsNullOrEmpty(bodyLocId)) {
                return false;
            }

            // The shop item definition is read under the literal key shopItemDef and must be
            // non-null for validation to pass.
            return data.TryGet ("shopItemDef", out shopItemDef) && shopItemDef != null;
        }
    }
}
