/*
 * Drives one order-set entry in the timed orders world menu. Init caches the state controller and
 * lockbox widget and hooks tooltip receivers. UpdateView then maps the parent timed order's state
 * and the set's own state to one of four UI states. ChangeUIState applies that state, raises
 * UIStateChangedEvent and, for the next-order state, fills the requirement icons from the cargo
 * list, which is paired with requirementIcons by index. Init must run before the OrderSetModel
 * setter is used, and Dispose unhooks the tooltip handlers.
 */
using System;
using System.Linq;
using UnityEngine;
using Talrora.DataModel;
using Talrora.Managers;
using Talrora.UI;
using Talrora.UI.State;
using Talrora.UI.Tooltips;

namespace Talrora.GameStates.World
{
    public class TimedOrdersWorldMenuUIEntry : MonoBehaviour
	{
        /// <summary>
        /// State names passed to UIStateController.ChangeState; UpdateView picks one on each
        /// refresh.
        /// </summary>
        public const string UI_STATE_CURRENT_ORDER = "CurrentOrder";
        public const string UI_STATE_NEXT_ORDER = "NextOrder";
        public const string UI_STATE_COMPLETE = "Complete";
        public const string UI_STATE_COOLDOWN = "OnCooldown";

        private const string NEXT_ICONS_LAYOUT_GROUP = "NextIconsLayoutGroup";

        /// <summary>
        /// Slot i shows, and gives tooltips for, the required good of CargoModels[i].
        /// </summary>
        [SerializeField]
        private UIAsyncTexture[] requirementIcons;
        private TimedOrdersOrderSetModel orderSetModel;
        private UIStateController uiStateController;
        private LockboxWidget lockboxWidget;
        private TooltipReceiver[] tooltips;

        public TimedOrdersOrderSetModel OrderSetModel
        {
            get { return orderSetModel; }
            // Assigning refreshes the view at once, so Init must already have cached
            // uiStateController and lockboxWidget.
            set
            {
                orderSetModel = value;
                UpdateView();
            }
        }

        public Action UIStateChangedEvent;

        public void Init(TimedOrdersOrderSetModel orderSetModel)
        {
            this.orderSetModel = orderSetModel;
            this.uiStateController = GetComponent<UIStateController>();
            this.lockboxWidget = GetComponentInChildren<LockboxWidget>(true);
            this.lockboxWidget.TooltipShowSide = TooltipManager.TooltipShowSide.RIGHT;
            // Tooltips are hooked only when a child named NextIconsLayoutGroup is found;
            // GetComponentsInChildren with true also collects receivers on inactive objects.
            Transform requiredIconsLayoutGroup = Core.TransformUtils.FindTransformWithName(this.transform, NEXT_ICONS_LAYOUT_GROUP, true);
            if (requiredIconsLayoutGroup != null)
            {
                tooltips = requiredIconsLayoutGroup.GetComponentsInChildren<TooltipReceiver>(true);
                foreach (TooltipReceiver tooltip in tooltips)
                {
                    tooltip.ShowTooltipEvent += OnShowTooltip;
                }
            }

            UpdateView();
        }

        /// <summary>
        /// Removes the handlers added in Init, and does nothing when no layout group was found.
        /// </summary>
        public void Dispose()
        {
            if (tooltips != null)
            {
                foreach (TooltipReceiver tooltip in tooltips)
                {
                    tooltip.ShowTooltipEvent -= OnShowTooltip;
                }
            }
        }

        private void UpdateView()
        {
            // A READY or COOLDOWN parent order overrides the set's own state. A waiting set
            // switches to NextOrder only when a previous set exists, and otherwise the current UI
            // state is left unchanged. Loading shows CurrentOrder, and any other set state shows
            // Complete.
            if (orderSetModel.TimedOrdersModel.TimedOrderState == TimedOrdersModel.TimedOrderStates.READY
                || orderSetModel.TimedOrdersModel.TimedOrderState == TimedOrdersModel.TimedOrderStates.COOLDOWN)
            {
                ChangeUIState(UI_STATE_COOLDOWN);
            }
            else if (orderSetModel.OrderSetState == TimedOrdersOrderSetModel.States.WaitingToLoad)
            {
                if (orderSetModel.TimedOrdersModel.GetPreviousOrderSetModel(orderSetModel) != null)
                {
                    ChangeUIState(UI_STATE_NEXT_ORDER);
                }
            }
            else if (orderSetModel.OrderSetState == TimedOrdersOrderSetModel.States.Loading)
            {
                ChangeUIState(UI_STATE_CURRENT_ORDER);
            }
            else
            {
                ChangeUIState(UI_STATE_COMPLETE);
            }

            // The lockbox is re-initialised with the set's reward on every refresh, whatever state
            // was chosen.
            this.lockboxWidget.Init(orderSetModel.RewardId, "UNCOLLECTABLE");
        }

        public void ChangeUIState(string newState)
        {
            this.uiStateController.ChangeState(newState);

            // Listeners are notified after the controller switches state but before the icons are
            // filled.
            if (UIStateChangedEvent != null)
            {
                UIStateChangedEvent.Invoke();
            }

            if (newState == UI_STATE_NEXT_ORDER)
            {
                SetRequirementIcons();
            }
        }

        private void SetRequirementIcons()
        {
            // A cargo whose required good has no item definition leaves its icon slot unchanged.
            for (int i = 0; i < orderSetModel.CargoModels.Count; i++)
            {
                TimedOrdersCargoModel cargo = orderSetModel.CargoModels[i];
                ItemDef itemDef = Talrora.Managers.ItemManager.GetItemDef<ItemDef>(cargo.RequiredGoodId);
                if (itemDef != null)
                {
                    requirementIcons[i].SetTextureAssetId(itemDef.IconAssetId);
                }
            }
        }

        private void OnShowTooltip(GameObject tooltipTarget)
        {
            // Finds the icon slot that raised the tooltip by comparing GameObjects; the value
            // stays -1 when the target is not one of the icons.
            int tooltipIndex = -1;
            for (int i = 0; i < requirementIcons.Length; i++)
            {
                if (requirementIcons[i].gameObject == tooltipTarget)
                {
                    tooltipIndex = i;
                    break;
                }
            }

            // No tooltip is shown for targets outside the icon set, or for slots with no matching
            // cargo, e.g. slot 3 when there are 3 cargo models.
            if (tooltipIndex == -1 || tooltipIndex >= orderSetModel.CargoModels.Count)
            {
                return;
            }

            TimedOrdersCargoModel cargo = orderSetModel.CargoModels[tooltipIndex];
            ItemDef itemDef = Talrora.Managers.ItemManager.GetItemDef<ItemDef>(cargo.RequiredGoodId);

            if (itemDef != null)
            {
                Core.PropertyContainer tooltipData = LootManager.GetTooltipDataForLoot(itemDef.Id);
                TooltipManager.ShowTooltip(TooltipManager.TooltipType.HEADER_BODY, TooltipManager.TooltipShowSide.RIGHT, tooltipTarget.transform, tooltipData);
            }
        }
	}
}
