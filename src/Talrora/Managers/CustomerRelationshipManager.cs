/*
 * Decides whether to show server-driven CRM events for a named trigger, presents each one as a map
 * badge, a deep-link popup or a sale popup, and acts on the player's button clicks. CheckTrigger
 * first checks the player against global level and quest requirements, then asks
 * GS.Api.CRM.checkForEvent. CheckNextEvent and DisplayEvent wait for the event's popup to load,
 * attach a click handler and show it according to its type. A click either accepts the event (IAP
 * purchase, deep link or follow-up trigger) or declines it, and a decline passes the same event
 * back to CheckNextEvent. The static activePopups and activeBadges sets are shared by every path:
 * badges are hidden while a popup is open and shown again once the last popup is closed.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Core;
using gs;
using gs.crm;
using gs.data;
using gs.popup;
using Talrora.Analytics;
using Talrora.DataModel;
using Talrora.GameStates.World;
using Talrora.UI;
using Talrora.Utils;
using Facebook.Unity;
using Talrora.Social.Facebook;
using UnityEngine.Purchasing;

namespace Talrora.Managers
{
    public static class CustomerRelationshipManager
    {

        #region Constants

        public const string CRM_EVENT_GAME_LAUNCH = "game_launch";
        public const string CRM_EVENT_MAP_READY = "map_ready";
        /// <summary>
        /// These values must exactly match crmEvent.type, because DisplayEvent and HandleClickEvent
        /// switch on them. An event of any other type gets a click handler but is never shown.
        /// </summary>
        private const string EVENT_TYPE_SALE = "sale";
        private const string EVENT_TYPE_DEEP_LINK = "deep_link";
        private const string EVENT_TYPE_MAP_BADGE = "map_badge";

        /// <summary>
        /// Values of the deep link's "type" field that HandleDeepLink matches; any other value does
        /// nothing.
        /// </summary>
        private const string LINK_TYPE_URL = "web_url";
        private const string LINK_TYPE_STORE_IAP = "store_iap";
        private const string LINK_TYPE_STORE_COIN = "store_coin";
        private const string LINK_TYPE_INBOX = "inbox";
        private const string LINK_TYPE_FACEBOOK_CONNECT = "facebook_connect";
        private const string LINK_TYPE_SETTINGS = "settings";
        private const string LINK_TYPE_FIRE_TRIGGER = "fire_trigger";
        private const string LINK_TYPE_GIFT_ITEM = "gift_item";
        private const string LINK_TYPE_GIFT_MULTIPLE_ITEM_TYPES = "gift_multi_items";

        /// <summary>
        /// Global keys read by UserMeetsRequirements, which supplies defaults when they are
        /// missing.
        /// </summary>
        private const string GLOBAL_MIN_LEVEL_KEY = "crm-min-level";
        private const string GLOBAL_MIN_COMPLETED_QUEST_KEY = "crm-min-completed-quest";

        #endregion

        #region Fields

        private static CustomerRelationshipEvent countdownEvent;
        private static gs.log.Logger logger = LoggerFactory.GetLogger("Talrora.Managers.CustomerRelationshipManager");
        /// <summary>
        /// Popups currently on screen, split by role; being HashSets, adding the same popup twice
        /// leaves one entry.
        /// </summary>
        private static HashSet<Popup> activeBadges = new HashSet<Popup>();
        private static HashSet<Popup> activePopups = new HashSet<Popup>();

        #endregion

        #region Lifecycle

        /// <summary>
        /// True from ShowPopup until the end-of-frame cleanup in HidePopup removes the last popup.
        /// </summary>
        public static bool IsPopupShown
        {
            get { return activePopups.Count > 0; }
        }

        public static bool IsBadgeActive
        {
            get { return activeBadges.Count > 0; }
        }

        /// <summary>
        /// Example: if crm-min-level is 5 and the player is level 4, the result is false. The quest
        /// rule passes when no quest id is configured, when the id has no quest def, or when the
        /// quest is completed, so an unknown id never blocks CRM.
        /// </summary>
        private static bool UserMeetsRequirements()
        {
            if (PlayerModel.Instance.Level < GlobalsManager.Opt<int>(GLOBAL_MIN_LEVEL_KEY, 1))
            {
                return false;
            }

            string mustHaveCompletedQuestId = GlobalsManager.Opt<string>(GLOBAL_MIN_COMPLETED_QUEST_KEY, null);
            return string.IsNullOrEmpty(mustHaveCompletedQuestId) ||
                TalroraQuestManager.GetQuestDef<BaseQuestDef>(mustHaveCompletedQuestId) == null ||
                TalroraQuestManager.IsQuestCompleted(mustHaveCompletedQuestId);
        }

        #endregion

        #region CRM Handlers
        /// <summary>
        /// Nothing is shown if the requirements fail or the API returns null; otherwise the event
        /// goes through the same CheckNextEvent path that declines use.
        /// </summary>
        public static void CheckTrigger(string trigger)
        {
            if (!UserMeetsRequirements())
            {
                logger.Debug("Not showin CRM Trigger: {0}. User does not meet requirements.", trigger);
                return;
            }

            logger.Debug("Checking CRM Trigger: {0}", trigger);
            CustomerRelationshipEvent crmEvent = GS.Api.CRM.checkForEvent(trigger);
            if (crmEvent != null)
            {
                CheckNextEvent(crmEvent);
            }
        }

        /// <summary>
        /// Hides and disposes every tracked popup and badge, then empties both sets;
        /// InputBlockerPanel is left as it is.
        /// </summary>
        public static void Dispose()
        {
            foreach (Popup activePopup in activePopups)
            {
                activePopup.hide();
                activePopup.Dispose();
            }
            activePopups.Clear();

            foreach (Popup activeBadge in activeBadges)
            {
                activeBadge.hide();
                activeBadge.Dispose();
            }
            activeBadges.Clear();
        }

        /// <summary>
        /// Also re-entered with the same crmEvent object after a decline or a failure. Once hasNext
        /// reports false, the chain ends silently.
        /// </summary>
        private static void CheckNextEvent(CustomerRelationshipEvent crmEvent)
        {
            if (crmEvent == null || !crmEvent.hasNext())
            {
                return;
            }
            logger.Debug("Display Event: {0}", crmEvent.type);
            DisplayEvent(crmEvent);
        }

        /// <summary>
        /// An event without a popup or data is dropped, and no next event is tried.
        /// </summary>
        private static void DisplayEvent(CustomerRelationshipEvent crmEvent)
        {
            if (crmEvent == null || crmEvent.popup == null || crmEvent.data == null)
            {
                return;
            }

            var popup = crmEvent.popup;
            // Declared as null first so that each lambda can refer to both handlers and
            // unsubscribe them.
            EventHandler<PopupEventArgs> loadFailureHandler = null;
            EventHandler<PopupEventArgs> loadSuccessHandler = null;
            // On load failure both handlers are removed, the popup is disposed and the next event
            // is tried, so one broken asset does not stop the chain.
            loadFailureHandler = (sender, e) =>
            {
                popup.PopupLoaded -= loadSuccessHandler;
                popup.PopupLoadFailed -= loadFailureHandler;
                popup.hide();
                popup.Dispose();
                CheckNextEvent(crmEvent);
            };
            popup.PopupLoadFailed += loadFailureHandler;

            // Both load handlers are removed first so the setup runs once, even if PopupLoaded
            // fires again.
            loadSuccessHandler = (sender, e) =>
            {
                popup.PopupLoaded -= loadSuccessHandler;
                popup.PopupLoadFailed -= loadFailureHandler;
                EventHandler<ButtonClickArgs> clickHandler = null;
                clickHandler = (clickSender, clickEvent) =>
                {
                    // close_on_click defaults to true for sales and deep links and to false for
                    // map badges. A badge therefore stays up after a click unless the data says
                    // otherwise.
                    bool closeOnClick = Data.Opt<bool>(crmEvent.data, "close_on_click", crmEvent.type != EVENT_TYPE_MAP_BADGE);

                    popup.PopupLoadFailed -= loadFailureHandler;

                    if (closeOnClick)
                    {
                        popup.onButtonClick -= clickHandler;
                        // The click action runs only after the end-of-frame hide, so anything it
                        // opens comes after the old popup is removed and input is unblocked.
                        HidePopup(popup, () =>
                        {
                            HandleClickEvent(crmEvent, clickEvent);
                        });
                    }
                    else
                    {
                        HandleClickEvent(crmEvent, clickEvent);
                    }
                };
                popup.onButtonClick += clickHandler;
                switch (crmEvent.type)
                {
                    case EVENT_TYPE_MAP_BADGE:
                        ShowBadge(popup);
                        break;
                    case EVENT_TYPE_DEEP_LINK:
                        ShowPopup(popup);
                        break;
                    case EVENT_TYPE_SALE:
                        ShowSalePopup(crmEvent, popup);
                        break;
                }
            };

            // An already loaded popup runs the success handler at once with null arguments;
            // otherwise the handler waits for PopupLoaded.
            if (popup.isLoaded())
            {
                loadSuccessHandler(null, null);
            }
            else
            {
                popup.PopupLoaded += loadSuccessHandler;
            }
        }

        private static void HandleClickEvent(CustomerRelationshipEvent crmEvent, ButtonClickArgs args)
        {
            switch (crmEvent.type)
            {
                case EVENT_TYPE_SALE:
                    HandleSaleClickedEvent(crmEvent, args);
                    break;
                case EVENT_TYPE_DEEP_LINK:
                    HandleDeepLinkClickedEvent(crmEvent, args);
                    break;
                case EVENT_TYPE_MAP_BADGE:
                    HandleMapBadgeClickedEvent(crmEvent, args);
                    break;
            }
        }

        private static void HandleSaleClickedEvent(CustomerRelationshipEvent crmEvent, ButtonClickArgs args)
        {
            // "purchase" or "ok" starts the purchase, and any other button id counts as a decline.
            // A missing package is logged and stops the chain without trying the next event.
            if ("purchase".Equals(args.id) || "ok".Equals(args.id))
            {
                // Get package
                string bundleId = Data.Opt<string>(crmEvent.data, "package");

                if (string.IsNullOrEmpty(bundleId))
                {
                    logger.Error("Missing package.");
                    return;
                }

                TryInitializeIAP(crmEvent, bundleId);

            }
            else
            {
                // Decline
                CheckNextEvent(crmEvent);
            }
        }

        /// <summary>
        /// An unknown bundle shows a ProductUnavailable confirmation and moves to the next event
        /// when it closes. Otherwise the loading panel stays up until the init failure path or one
        /// of TryPurchaseBundle's callbacks hides it.
        /// </summary>
        public static void TryInitializeIAP(CustomerRelationshipEvent crmEvent, string bundleId)
        {
            IAPDef def = IAPManager.Instance.GetIAPDefByBundleId(bundleId);
            if (def == null)
            {
                logger.Error("There is no matching def for bundle id {0}", bundleId);
                IAPConfirmationMenu.Show(
                            new IAPConfirmationMenu.InitializationVO(bundleId, PurchaseFailureReason.ProductUnavailable),
                            () =>
                            {
                                CheckNextEvent(crmEvent);
                            });
                return;
            }

            WorldUI.Instance.ShowLoadingPanel();

            Action successfulInitAction = () =>
            {
                TryPurchaseBundle(crmEvent, def);
            };

            Action<InitializationFailureReason> initFailureAction = (failureReason) =>
            {
                WorldUI.Instance.HideLoadingPanel();
                IAPConfirmationMenu.Show(
                            new IAPConfirmationMenu.InitializationVO(failureReason),
                            () =>
                            {
                                CheckNextEvent(crmEvent);
                            });
            };

            // Subscribed before InitializePlatformStore is called, so an event raised during that
            // call is still received.
            IAPManager.Instance.InitializationSuccessEvent += successfulInitAction;
            IAPManager.Instance.InitializationFailureEvent += initFailureAction;
            IAPManager.Instance.InitializePlatformStore();
        }

        private static void TryPurchaseBundle(CustomerRelationshipEvent crmEvent, IAPDef def)
        {
            // A success completes the event once the confirmation closes; a failure instead moves
            // on to the next event.
            var successAction = new Action<string, CurrencyDeltaContext>((iapDefId, currencyDeltaContext) =>
            {
                WorldUI.Instance.HideLoadingPanel();
                IAPConfirmationMenu.Show(
                    new IAPConfirmationMenu.InitializationVO(
                        iapDefId,
                        currencyDeltaContext),
                    () =>
                    {
                        if (crmEvent != null)
                        {
                            crmEvent.complete();
                        }
                    });
            });

            var failureAction = new Action<string, PurchaseFailureReason>((iapDefId, failureReason) =>
            {
                WorldUI.Instance.HideLoadingPanel();
                IAPConfirmationMenu.Show(
                    new IAPConfirmationMenu.InitializationVO(
                        iapDefId,
                        failureReason),
                    () =>
                    {
                        if (crmEvent != null)
                        {
                            CheckNextEvent(crmEvent);
                        }
                    });
            });

            IAPManager.Instance.TryPurchase(def.Id, successAction, failureAction);
        }

        private static void HandleDeepLinkClickedEvent(CustomerRelationshipEvent crmEvent, ButtonClickArgs args)
        {
            // Only "ok" or "click" accepts. The event is completed before the deep link runs, so a
            // fire_trigger link starts its new check after this event is already marked complete.
            if ("ok".Equals(args.id) || "click".Equals(args.id))
            {
                crmEvent.complete();
                HandleDeepLink(crmEvent.data);
            }
            else
            {
                // Decline
                CheckNextEvent(crmEvent);
            }
        }

        /// <summary>
        /// Dispatches on the data's "type" field; a missing type returns without logging.
        /// </summary>
        private static void HandleDeepLink(IDictionary<string, object> data)
        {
            string type = Data.Opt<string>(data, "type");

            if (string.IsNullOrEmpty(type))
            {
                return;
            }

            switch (type)
            {
                case LINK_TYPE_URL:
                    string link = Data.Opt<string>(data, "link");
                    if (!string.IsNullOrEmpty(link))
                    {
                        UrlUtils.OpenLinkInWebView(link);
                    }
                    else
                    {
                        logger.Error("Missing link for web_url type deep link.");
                    }

                    // The gift is optional for web links, so a link with no gift_type grants
                    // nothing and logs nothing.
                    TryGrantPlayerItem(data, "gift_type", "Url Click", true);
                    break;

                case LINK_TYPE_STORE_IAP:
                case LINK_TYPE_STORE_COIN:
                    // Both store link types open the same shop menu.
                    IAPShopMenu.Show(null);
                    break;

                case LINK_TYPE_INBOX:
                    WorldUI.Instance.ShowSocialHub(Social.SocialHubVH.SocialHubStates.Social, 3);
                    break;

                case LINK_TYPE_FACEBOOK_CONNECT:
                    // Runs only when not already logged in. social_ref defaults to "unknown_crm"
                    // and is used both for the start tracking and for the connect tracking.
                    if (!FB.IsLoggedIn)
                    {
                        string socialRef = Data.Opt<string>(data, "social_ref", "unknown_crm");
                        SocialConnectUtils.TrackConnectStart(socialRef);
                        var request = new FacebookLoginRequest();
                        request.Permissions = Permissions.LoginPermissions;
                        request.TaskCompleted += _ =>
                        {
                            SocialConnectUtils.TrackFBConnect(socialRef);
                        };
                        request.TaskError += _ => UIUtil.ShowFacebookErrorPopup("facebook-error-connect");
                        request.StartTask();
                    }
                    break;
                
                case LINK_TYPE_SETTINGS:
                    WorldUI.Instance.ShowSettingsMenu();
                    break;

                case LINK_TYPE_FIRE_TRIGGER:
                    string trigger = Data.Opt<string>(data, "trigger");
                    if (!string.IsNullOrEmpty(trigger))
                    {
                        // Re-enters CheckTrigger, so one deep link can chain into another CRM
                        // event, still gated by UserMeetsRequirements.
                        CheckTrigger(trigger);
                    }
                    else
                    {
                        logger.Error("Missing trigger for fire_trigger deeplink.");
                    }
                    break;

                case LINK_TYPE_GIFT_ITEM:
                    TryGrantPlayerItem(data, "subtype", "Collect");
                    break;

                case LINK_TYPE_GIFT_MULTIPLE_ITEM_TYPES:
                    List<Dictionary<string, object>> items;
                    // "items" must hold a List of dictionaries. Each entry is granted on its own
                    // from its "subtype" and "amount", so one bad entry only logs.
                    if (Facebook.Unity.Utilities.TryGetValue(data, "items", out items))
                    {
                        foreach (var itemData in items)
                        {
                            TryGrantPlayerItem(itemData, "subtype", "Collect");
                        }
                    }
                    else
                    {
                        logger.Error("Missing item list for deep link {0}.", LINK_TYPE_GIFT_MULTIPLE_ITEM_TYPES);
                    }

                    break;
            }
        }

        /// <summary>
        /// Reads the item id under giftKey and "amount", which defaults to -1. Example: an amount
        /// of 0 or a missing amount logs an error and grants nothing. optional only silences the
        /// log when the item id itself is missing.
        /// </summary>
        private static void TryGrantPlayerItem(IDictionary<string, object> data, string giftKey, string trackingAction, bool optional = false)
        {
            string giftType = Data.Opt<string>(data, giftKey);

            if (!string.IsNullOrEmpty(giftType))
            {
                int quantity = Data.Opt<int>(data, "amount", -1);
                if (quantity > 0)
                {
                    CustomerRelationshipManager.GrantPlayerItem(giftType, quantity, trackingAction);
                }
                else
                {
                    logger.Error("Missing amount for reward gift type {0}.", giftType);
                }
            }
            else if (!optional)
            {
                logger.Error("Missing required gift data for crm deeplink.");
            }
        }

        private static void GrantPlayerItem(string itemId, int quantity, string trackingAction)
        {
            // Currencies use CurrencyAdd with applyImmediately false and are tracked as "Gems" for
            // "premium" and "Coins" otherwise; every other id goes to the inventory. Either way
            // the returned context is applied below, and a null context is skipped.
            IDeltaContext context =
                PlayerModel.Instance.IsCurrency(itemId) ?
                    PlayerModel.Instance.CurrencyAdd(
                        currencyId: itemId,
                        amount: quantity,
                        type: "soft",
                        applyImmediately: false,
                        currencyTracking: new EarnCurrencyTracking(
                            null,
                            itemQuantity: 0,
                            currencyCode: itemId == "premium" ? "Gems" : "Coins",
                            currencyAmount: quantity,
                            category: "CRM",
                            action: trackingAction)) :
                    InventoryManager.AddCRMInventoryItem(
                        itemId,
                        quantity,
                        trackingAction);

            if (context != null)
            {
                context.Apply();
            }
        }

        private static void OnFacebookConnectSuccess(Core.AsyncTasks.IAsyncTask task)
        {

        }

        private static void OnFacebookConnectFailure(Core.AsyncTasks.IAsyncTask task)
        {
            UIUtil.ShowFacebookErrorPopup("facebook-error-connect");
        }

        /// <summary>
        /// Only "click" accepts. The follow-up trigger is the prefix plus the data's "type" value;
        /// for example, "sale" gives "map_badge_click_sale".
        /// </summary>
        private static void HandleMapBadgeClickedEvent(CustomerRelationshipEvent crmEvent, ButtonClickArgs args)
        {
            if ("click".Equals(args.id))
            {
                crmEvent.complete();
                CheckTrigger("map_badge_click_" + crmEvent.data["type"]);
            }
            else
            {
                // Decline
                CheckNextEvent(crmEvent);
            }
        }

        /// <summary>
        /// Hides the badges and blocks input before showing the popup. The popup is centred on
        /// screen: a 600-wide popup on a 1920-wide screen gets x = 660.
        /// </summary>
        private static void ShowPopup(Popup popup)
        {
            TryHideActiveBadges();
            InputBlockerPanel.Enable();

            activePopups.Add(popup);
            popup.x = (int)(Screen.width / 2f - popup.width / 2f);
            // Screen.height / 2 is integer division, so for a height of 1081 the centre is 540
            // before half the popup height is subtracted.
            popup.y = (int)(Screen.height / 2 - popup.height / 2f);
            popup.show();
            logger.Debug("Popup shown.");
        }

        /// <summary>
        /// Only hides the badges; they stay in activeBadges so that TryShowActiveBadges can show
        /// them again.
        /// </summary>
        private static void TryHideActiveBadges()
        {
            foreach (Popup badge in activeBadges)
            {
                badge.hide();
            }
        }

        /// <summary>
        /// Badges stay hidden while any popup remains open.
        /// </summary>
        private static void TryShowActiveBadges()
        {
            if (activePopups.Count > 0)
            {
                return;
            }

            foreach (Popup badge in activeBadges)
            {
                badge.show();
            }
        }

        /// <summary>
        /// The countdown is requested only when expireAt is not -1.
        /// </summary>
        private static void ShowSalePopup(CustomerRelationshipEvent crmEvent, Popup popup)
        {
            ShowPopup(popup);

            if (crmEvent.expireAt != -1)
            {
                ShowCountdown(crmEvent);
            }
        }

        /// <summary>
        /// All of this is deferred to the end of the frame. The input blocker is released, the
        /// popup is removed and disposed, and badges are shown again, all before the callback runs.
        /// </summary>
        private static void HidePopup(Popup popup, Action completeCallback)
        {
            DelayedCallController.WaitForEndOfFrame(() =>
            {
                InputBlockerPanel.Disable();
                if (activePopups.Contains(popup))
                {
                    activePopups.Remove(popup);
                }
                popup.hide();
                popup.Dispose();
                logger.Debug("Popup hidden.");
                TryShowActiveBadges();

                if (completeCallback != null)
                {
                    completeCallback();
                }
            });
        }

        /// <summary>
        /// Anchors the badge bottom-left, e.g. y = 1080 - 120 = 960. Unlike ShowPopup, it neither
        /// blocks input nor hides other badges.
        /// </summary>
        private static void ShowBadge(Popup badge)
        {
            activeBadges.Add(badge);
            badge.x = 0;
            badge.y = Screen.height - badge.height;
            badge.show();
            logger.Debug("Map badge shown");
        }

        private static void ShowCountdown(CustomerRelationshipEvent crmEvent)
        {
        }

        private static void HideCountdown()
        {
        }

        /// <summary>
        /// Mirrors HidePopup for badges at the end of the frame, without touching the input blocker
        /// or reshowing other badges.
        /// </summary>
        private static void HideBadge(Popup badge, Action completeCallback)
        {
            DelayedCallController.WaitForEndOfFrame(() =>
            {
                if (activeBadges.Contains(badge))
                {
                    activeBadges.Remove(badge);
                }

                badge.hide();
                badge.Dispose();
                logger.Debug("Map badge hidden");

                if (completeCallback != null)
                {
                    completeCallback();
                }
            });
        }

        #endregion
    }
}
