/*
 * Holds everything needed to build one popup, loads its asset, and builds the popup on demand.
 * Load starts one async asset load and stores the returned load handle; the asset manager's
 * callback marks the proxy loaded and reports back through the given callback. GetPopup then
 * instantiates the asset once, initialises it with the stored callbacks and combined properties,
 * and returns that same instance on later calls. Dispose disposes only that instance, and only if
 * it was built.
 */
using Core;
using gs;
using gs.log;
using Talrora.UI.Popup;
using UnityEngine;

namespace Talrora.UI.Popup
{
    /// <summary>
    /// Simple container for a given popup instance which will manage on-demand instantiation.
    /// The proxy will be responsible for dispose of the wrapped popup, if and only if it was instantiated and returned by GetPopup().
    /// </summary>
    public class PopupProxy
    {
        private static gs.log.Logger logger = LoggerFactory.GetLogger<PopupProxy>();

        public string instanceId { get; private set; }
        private PopupDef popupDef;
        private System.Action<BasePopup> ctaCallback;
        private System.Action<BasePopup> cancelCallback;
        private PropertyContainer data;
        private Core.AssetManager.AssetLoadProxy assetLoadProxy;
        private System.Action<PopupProxy> loadCompleteCallback;
		public bool loaded = false;
        private BasePopup popup = null;

        public PopupProxy(PopupDef popupDef, System.Action<BasePopup> ctaCallback, System.Action<BasePopup> cancelCallback, PropertyContainer data, string instanceId)
        {
            this.popupDef = popupDef;
            this.ctaCallback = ctaCallback;
            this.cancelCallback = cancelCallback;
            this.data = data;
            this.instanceId = instanceId;
        }

        public void Dispose()
        {
            if (popup != null)
            {
                popup.Dispose();
            }
        }

        public void Load(System.Action<PopupProxy> loadCompleteCallback)
        {
            // A second Load is refused once a load handle exists, so each proxy starts at most one
            // asset load.
            if (assetLoadProxy != null)
            {
                logger.Error("Popup was already loaded!");
                return;
            }
            this.loadCompleteCallback = loadCompleteCallback;
            assetLoadProxy = Core.AssetManager.AssetManager.Instance.LoadAssetAsync(popupDef.AssetId, OnPopupLoaded);
        }

        private void OnPopupLoaded(Core.AssetManager.AssetLoadProxy assetLoadProxy)
        {
            // The handle passed in is not read; LoadId reports the one stored by Load.
            loaded = true;
            if (loadCompleteCallback != null)
            {
                loadCompleteCallback.Invoke(this);
            }
        }

        private BasePopup InstantiatePopup()
        {
            GameObject popupInstance =  Core.AssetManager.AssetManager.Instance.Instantiate<GameObject>(popupDef.AssetId);

            // construct properties
            PropertyContainer properties = new PropertyContainer();
            // Defaults from the popup definition are copied in first, then the caller's data is
            // added through Merge.
            if (popupDef.Data != null)
            {
                foreach (string key in popupDef.Data.Keys)
                {
                    properties.Add(key, popupDef.Data[key]);
                }
            }
            properties.Merge(data);

            BasePopup basePopup = popupInstance.GetComponent<BasePopup>();
            // The popup receives the callbacks given at construction and the combined properties.
            basePopup.Init(popupDef, ctaCallback, cancelCallback, properties);
         
            return basePopup;
        }

        public BasePopup GetPopup()
        {
            if(popup == null) {
                popup = InstantiatePopup();
            }
            return popup;
        }

        #region getters / setters
        public bool Loaded
        {
            get { return loaded; }
        }

        public int LoadId
        {
            // Before Load has stored a handle there is no load id, and this returns -1.
            get { return (assetLoadProxy != null) ? assetLoadProxy.LoadId : -1; }
        }

        public PopupDef PopupDef
        {
            get { return popupDef; }
        }
        #endregion getters / setters
    }
}
