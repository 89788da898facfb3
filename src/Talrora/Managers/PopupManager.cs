/*
 * Holds popup and transition definitions read from a JSON text asset, a registry of transition
 * classes keyed by id, and one shared PopupQueue. Init registers the TweenAlpha transition. Load
 * reads the asset asynchronously, parses it, and builds one PopupDef per key under "popups" and
 * one PopupTransitionDef per key under "transitions" before calling the success callback.
 * PopupData and both definition maps stay null until Load has parsed the data. Dispose clears the
 * maps and the registry and disposes the queue, but keeps the parsed data.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using gs.log;
using Core.AssetManager;
using Talrora.Utils;
using gs.data;
using Talrora.UI.Popup;
using Core;

namespace Talrora.Managers
{
    public static class PopupManager
    {
        private const string popupDefsAssetId = "popupDefinitions";

        private const string POPUP_DATA_KEY = "popups";
        private const string TRANSITION_DATA_KEY = "transitions";

        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<DefaultLogger>();

        private static Dictionary<string, object> popupData;
        public static Dictionary<string, object> PopupData
        {
            get { return popupData; }
        }

        private static Dictionary<string, PopupDef> popupDefMap;
        public static Dictionary<string, PopupDef> PopupDefMap
        {
            get { return popupDefMap; }
        }

        private static Dictionary<string, PopupTransitionDef> transitionDefMap;
        public static Dictionary<string, PopupTransitionDef> TransitionDefMap
        {
            get { return transitionDefMap; }
        }

        /// <summary>
        /// The queue is created once with the class. Dispose disposes it but does not replace it,
        /// so later calls reach the same disposed instance.
        /// </summary>
        private static PopupQueue popupQueue = new PopupQueue();
        public static PopupQueue Queue
        {
            get { return popupQueue; }
        }

        public static void Init()
        {
            RegisterTransitionClass("TweenAlpha", typeof(TweenAlphaTransition));
        }

        public static void Dispose()
        {
            if (registeredTransitionClasses != null)
            {
                registeredTransitionClasses.Clear();
            }
            if (popupQueue != null)
            {
                popupQueue.Dispose();
            }
            if (popupDefMap != null)
            {
                popupDefMap.Clear();
            }
            if (transitionDefMap != null)
            {
                transitionDefMap.Clear();
            }
        }

        private static Dictionary<string, Type> registeredTransitionClasses = new Dictionary<string, Type>();

        public static Type FindTransitionClass(string id)
        {
            Type type;
            // An unknown id logs an error and returns null rather than throwing.
            if (!registeredTransitionClasses.TryGetValue(id, out type))
            {
                logger.Error("Could not find Popup Transition Class with id: '{0}'", id);
            }
            return type;
        }

        private static void RegisterTransitionClass(string id, Type transitionClassType)
        {
            // On a duplicate id the first registered type is kept and an error is logged.
            if (!registeredTransitionClasses.ContainsKey(id))
            {
                registeredTransitionClasses.Add(id, transitionClassType);
            }
            else
            {
                logger.Error("Map already contains Popup Transition Class with id: '{0}'", id);
            }
        }

        public static void Load(System.Action successCallback, Action<String> failureCallback)
        {
            // The completion callback does not read loadProxy; it instantiates the text asset by
            // id instead.
            AssetManager.Instance.LoadAssetAsync(popupDefsAssetId, (global::Core.AssetManager.AssetLoadProxy loadProxy) =>
            {
                var popupDataAsset = AssetManager.Instance.Instantiate<TextAsset>(popupDefsAssetId);
                if (popupDataAsset == null)
                {
                    String err = "Popup Data data cannot be found";
                    logger.Error(err);
                    if (failureCallback != null)
                    {
                        failureCallback(err);
                    }
                    return;
                }

                // If parsing returns null, the raw text goes into the error passed to the failure
                // callback.
                popupData = gs.data.JSON.Parse<System.Collections.Generic.Dictionary<string, object>>(popupDataAsset.text);
                if (popupData == null)
                {
                    String err = String.Format("Popup Data data cannot be parsed: {0}", popupDataAsset.text);
                    logger.Error(err);
                    if (failureCallback != null)
                    {
                        failureCallback(err);
                    }
                    return;
                }

                // Both maps are rebuilt as new dictionaries, so a second Load replaces the earlier
                // definitions rather than merging with them.
                popupDefMap = new Dictionary<string, PopupDef>();
                var popupsData = gs.data.Data.Get<Dictionary<string, object>>(popupData, POPUP_DATA_KEY);
                foreach (var popupId in popupsData.Keys)
                {
                    // Each definition gets the full path "popups.<id>", while the map key is the
                    // bare id; transitions below follow the same pattern.
                    var popup = new PopupDef("popups." + popupId);
                    popupDefMap.Add(popupId, popup);
                }

                transitionDefMap = new Dictionary<string, PopupTransitionDef>();
                var transitionsData = gs.data.Data.Get<Dictionary<string, object>>(popupData, TRANSITION_DATA_KEY);
                foreach (var transitionId in transitionsData.Keys)
                {
                    var popup = new PopupTransitionDef("transitions." + transitionId);
                    transitionDefMap.Add(transitionId, popup);
                }

                // Success is reported only after both maps are fully built.
                if (successCallback != null)
                {
                    successCallback();
                }
            },
            null,
            false);
        }
    }
}
