/*
 * Shows the dialog that ends an in-app purchase step: store initialization failure, purchase
 * success, or purchase failure. Callers build an InitializationVO with the constructor for their
 * case and pass it to the static Show. Show tears down any earlier dialog and its loaded asset,
 * loads the prefab synchronously, parents it under the world UI and shows it. The close callback
 * destroys the dialog before running the caller's callback. Init picks the UI state and, on
 * success, fills the icon and name. OnMenuShown then spawns a premium currency doober from the
 * icon.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using System;

namespace Talrora.UI
{
    public class IAPConfirmationMenu : BaseMenu
    {
        public enum DialogType
        {
            InitializationFailure,
            PurchaseSuccess,
            PurchaseFailure
        }

        /// <summary>
        /// Each constructor sets DialogType and only the fields its case needs; the rest keep
        /// default values, such as a null IAPDefId for an initialization failure.
        /// </summary>
        public class InitializationVO
        {
            public readonly string IAPDefId;
            public readonly DialogType DialogType;
            public readonly InitializationFailureReason InitFailureReason;
            public readonly PurchaseFailureReason PurchaseFailureReason;
            public readonly DataModel.CurrencyDeltaContext CurrencyDeltaContext;
            
            public InitializationVO(string iapDefId, DataModel.CurrencyDeltaContext currencyDeltaContext)
            {
                IAPDefId = iapDefId;
                DialogType = DialogType.PurchaseSuccess;
                CurrencyDeltaContext = currencyDeltaContext;
            }
            
            public InitializationVO(string iapDefId, PurchaseFailureReason purchaseFailureReason)
            {
                IAPDefId = iapDefId;
                DialogType = DialogType.PurchaseFailure;
                PurchaseFailureReason = purchaseFailureReason;
            }
            
            public InitializationVO(InitializationFailureReason initializationFailureReason)
            {
                InitFailureReason = initializationFailureReason;
                DialogType = DialogType.InitializationFailure;
            }
        }

        /// <summary>
        /// State names passed to stateController, one for each DialogType.
        /// </summary>
        private const string CONFIRMED = "Confirmed";
        private const string FAILED = "Failed";
        private const string INITIALIZATION_FAILED = "InitializationFailed";

        public const string ASSET_ID = "IAPShopConfirmationMenu";

        /// <summary>
        /// Together with assetLoadProxy this holds the single open dialog, so a second Show
        /// replaces the first.
        /// </summary>
        private static IAPConfirmationMenu currentInstance = null;
        private static Core.AssetManager.AssetLoadProxy assetLoadProxy = null;

        private InitializationVO initializationVO;

        [SerializeField]
        private Talrora.UI.State.UIStateController stateController = null;
        
        [SerializeField]
        private UIAsyncTexture iconAsyncTexture = null;
        
        [SerializeField]
        private TMPro.TextMeshPro largeLabel = null;
        
        [SerializeField]
        private TMPro.TextMeshPro smallLabel = null;

        public void Init(InitializationVO initializationVO, Action onClosedCallback)
        {
            // Base setup stores the close callback before the VO is stored, and the VO must be set
            // before OnMenuShown reads it.
            Init(onClosedCallback);
            this.initializationVO = initializationVO;
            switch (initializationVO.DialogType)
            {
                case DialogType.InitializationFailure:
                    stateController.ChangeState(INITIALIZATION_FAILED);
                    break;
                case DialogType.PurchaseSuccess:
                    stateController.ChangeState(CONFIRMED);
                    var iapDef = Managers.IAPManager.Instance.GetIAPDef(initializationVO.IAPDefId);
                    // If no definition matches the id, the icon and label keep whatever the prefab
                    // already shows.
                    if (iapDef != null)
                    {
                        iconAsyncTexture.TextureAssetId = iapDef.IconAssetId;
                        largeLabel.text = Utils.LocalizationUtils.Get(iapDef.DisplayNameId);
                    }
                    break;
                case DialogType.PurchaseFailure:
                    stateController.ChangeState(FAILED);
                    break;
            }
        }

        public override void OnMenuShown()
        {
            base.OnMenuShown();

            if (initializationVO.DialogType == DialogType.PurchaseSuccess)
            {
                // The doober uses the context carried by the success VO and starts at the icon's
                // world position.
                Managers.DooberManager.Instance.AddPremiumCurrencyDoober(initializationVO.CurrencyDeltaContext, null, "hard-currency-icon", iconAsyncTexture.transform.position);
            }
        }

        public static void Show(InitializationVO initializationVO, Action onClosedCallback)
        {
            // Clearing first keeps only one dialog and one loaded asset at a time.
            DestroyCurrentInstance();
            assetLoadProxy = Core.AssetManager.AssetManager.Instance.LoadAssetSync(ASSET_ID).AssetLoadProxy;
            currentInstance = Core.AssetManager.AssetManager.Instance.Instantiate<GameObject>(ASSET_ID).GetComponent<IAPConfirmationMenu>();
            currentInstance.transform.SetParent(GameStates.World.WorldUI.Instance.transform, false);
            // The close callback destroys this dialog before invoking the caller's callback, which
            // may be null.
            currentInstance.Init(initializationVO,
                () =>
                {
                    DestroyCurrentInstance();
                    if (onClosedCallback != null)
                    {
                        onClosedCallback();
                    }
                });
            currentInstance.Show();
        }

        private static void DestroyCurrentInstance()
        {
            if (currentInstance != null)
            {
                // The instance is disposed and destroyed before its asset is unloaded, and both
                // statics are cleared so the next Show starts fresh.
                currentInstance.Dispose();
                Destroy(currentInstance.gameObject);
                currentInstance = null;
            }

            if (assetLoadProxy != null)
            {
                Core.AssetManager.AssetManager.Instance.UnloadAssets(assetLoadProxy.LoadId);
                assetLoadProxy = null;
            }
        }
    }
}
