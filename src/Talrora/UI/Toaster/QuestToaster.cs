/*
 * Quest toaster that fills its title, body and icon from localization ids and an icon asset id in
 * the data. On tap it passes the stored quest id to an optional callback. Every visual field is
 * cleared at the start of Init and again in Dispose, so keys absent from the data leave blank text
 * or no icon.
 */
namespace Talrora.UI.Toaster
{
    using Core;
    using Talrora;
    using Talrora.Utils;
    using System;
    using TMPro;
    using UnityEngine;
    using gs;
    using gs.log;

    public class QuestToaster : BaseToaster
    {
        public const string ASSET_ID = "QuestToaster";
        public const string TITLE_LOC_ID = "title_loc_id";
        public const string BODY_LOC_ID = "body_loc_id";
        public const string ICON_ASSET_ID = "icon_asset_id";
        public const string ON_TAP_CALLBACK = "on_tap_callback";
        public const string QUEST_ID = "quest_id";

        [Header("Quest Toaster")]
        [SerializeField]
        private UIAsyncTexture iconTexture;
        [SerializeField]
        private TextMeshPro titleText;
        [SerializeField]
        private TextMeshPro bodyText;
        private Action<string> onTapCallback;
        private string questId;

        private static gs.log.Logger logger = LoggerFactory.GetLogger<QuestToaster>();

        public override void Init(PropertyContainer data)
        {
            base.Init(data);
            // Reset before reading the data, so missing keys leave the toaster blank; base.Init
            // has already stored the data and hidden the object.
            this.iconTexture.TextureAssetId = null;
            this.titleText.text = string.Empty;
            this.bodyText.text = string.Empty;
            if (data == null)
            {
                // With no data the toaster can still be shown, only blank.
                logger.Error("Data for toaster was null!");
            }
            else
            {
                string titleLocId;
                if (data.TryGet<string>("title_loc_id", out titleLocId))
                {
                    this.titleText.text = LocalizationUtils.Get(titleLocId, null);
                }
                string bodyLocId;
                if (data.TryGet<string>("body_loc_id", out bodyLocId))
                {
                    this.bodyText.text = LocalizationUtils.Get(bodyLocId, null);
                }
                string iconAssetId;
                if (data.TryGet<string>("icon_asset_id", out iconAssetId))
                {
                    this.iconTexture.TextureAssetId = iconAssetId;
                }
                // Optional; without a callback a tap only dismisses the toaster through the base
                // press handling.
                data.TryGet<Action<string>>("on_tap_callback", out this.onTapCallback);
                data.TryGet<string>("quest_id", out this.questId);
            }
        }

        public override void Dispose()
        {
            // Base disposal clears the data container and completion listener; the quest-specific
            // fields are reset after it.
            base.Dispose();
            this.iconTexture.TextureAssetId = null;
            this.titleText.text = string.Empty;
            this.bodyText.text = string.Empty;
            this.onTapCallback = null;
            this.questId = null;
        }

        protected override void OnPress(bool isPressed)
        {
            // Fires only on release. By then the press-down half of the tap has already gone
            // through base.OnPress, which ends the idle period and starts hiding.
            if (!isPressed && this.onTapCallback != null)
            {
                this.onTapCallback(this.questId);
            }
            base.OnPress(isPressed);
        }

        public override string ToasterType
        {
            get
            {
                return ToasterTypes.QUEST;
            }
        }
    }
}
