/*
 * Drives one offer card in the in-app purchase shop. Init fills the banner, cost, quantity, name
 * and icon from an IAPDef, and the category decides which banner text is used. Show and Hide
 * control visibility through the alpha component, with an optional delayed entrance animation. A
 * purchase click passes the stored definition to the callback given in Init, and Dispose drops
 * both references.
 */
using TMPro;
using UnityEngine;
using System;
using Talrora.DataModel;
using Talrora.Managers;
using System.Collections.Generic;
using Talrora.Utils;
using Talrora.Audio;

namespace Talrora.UI
{
    public class IAPShopEntry : MonoBehaviour
    {
        private const string BANNER = "banner";
        private const string NO_BANNER = "no_banner";

        private IAPDef def = null;
        
        public IAPDef Def
        {
            get
            {
                return def;
            }
        }

        private System.Action<IAPDef> clickCallback;

        [SerializeField]
        private AnimatedAlpha animatedAlpha = null;
        
        [SerializeField]
        private TextMeshPro costLabel = null;

        [SerializeField]
        private TextMeshPro countLabel = null;

        [SerializeField]
        private TextMeshPro bannerLabel = null;
        
        [SerializeField]
        private TextMeshPro nameLabel = null;
        
        [SerializeField]
        private UIAsyncTexture iconAsyncTexture = null;
        
        [SerializeField]
        private Talrora.UI.State.UIStateController stateController = null;
        
        [SerializeField]
        private Animation enterAnimation = null;


        public void Init(IAPDef def, string category, Action<IAPDef> clickCallback)
        {
            this.def = def;
            this.clickCallback = clickCallback;

            // Only the "all" category uses AllBannerTextId; every other category uses
            // PopularBannerTextId.
            string bannerTextId = (category == "all") ? def.AllBannerTextId : def.PopularBannerTextId;
            // A null or empty banner id selects the no_banner state, which the state controller
            // uses to set the card's banner look.
            stateController.ChangeState(string.IsNullOrEmpty(bannerTextId) ? NO_BANNER : BANNER);
            bannerLabel.text = LocalizationUtils.Get(bannerTextId);
            
            costLabel.text = def.CostString;
            // The localized "quantity-required" text has {QUANTITY} replaced by the premium
            // currency amount, e.g. 500.
            countLabel.text = LocalizationUtils.Get("quantity-required",  new Dictionary<string, string>(){
                {"{QUANTITY}", def.PremiumCurrencyValue.ToString()}});
            nameLabel.text = LocalizationUtils.Get(def.DisplayNameId);
            
            iconAsyncTexture.TextureAssetId = def.IconAssetId;
        }

        public void Show(bool animate, float delay = 0)
        {
            if (animate)
            {
                // Alpha drops to zero at once; after the delay the entrance animation plays if one
                // is assigned. For example, the shop passes 0.26 seconds for the third card.
                animatedAlpha.alpha = 0.0f;
                Core.DelayedCallController.DelayCall(delay, () =>
                {
                    if (enterAnimation != null)
                    {
                        enterAnimation.Play();
                    }
                });
            }
            else
            {
                animatedAlpha.alpha = 1.0f;
            }
        }

        public void Hide()
        {
            animatedAlpha.alpha = 0.0f;
        }
        
        public void OnClickedPurchase()
        {
            // Does nothing after Dispose or when no callback was given.
            if (clickCallback != null)
            {
                clickCallback(def);
            }
        }

        public void Dispose()
        {
            def = null;
            clickCallback = null;
        }
    }
}
