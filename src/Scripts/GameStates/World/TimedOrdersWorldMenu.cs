/*
 * Shows the timed orders: a UI state taken from the model's state, one entry per order set, and a
 * countdown with a rush button during cooldown. Init loads the model, binds the entries by index,
 * and subscribes to the manager's change event and two global events. Each model change reloads
 * the model, restarts the countdown and, after a completed order, shows the Complete state on the
 * entries. Rushing prices the remaining cooldown, may ask for confirmation, spends premium
 * currency, rushes the cooldown and starts the next order.
 */
namespace Talrora.GameStates.World
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using Talrora.UI;
	using Talrora.UI.State;
	using Talrora.Managers;
	using Talrora.DataModel;
	using Talrora.Utils;
    using Core;

	public class TimedOrdersWorldMenu : BaseMenu, IEventHandler
	{
		public const string ASSET_ID = "TimedOrdersWorldUI";

		/// <summary>
		/// Key of the countdown that SetupRushLabels creates and OnTimedOrderModified destroys.
		/// </summary>
		private const string TIMED_ORDERS_UI_COUNTDOWN_TIMER = "TimedOrdersUICountdownTimer";

		public const string UI_STATE_READY = "Ready";
		public const string UI_STATE_ACTIVE = "Active";
		public const string UI_STATE_COOLDOWN = "Cooldown";

		/// <summary>
		/// Maps each model state to the UI state name given to the state controller.
		/// </summary>
		public static Dictionary<TimedOrdersModel.TimedOrderStates, string> TimedOrderStateToUIStateMap = new Dictionary<TimedOrdersModel.TimedOrderStates, string>
		{
			{ TimedOrdersModel.TimedOrderStates.READY, UI_STATE_READY },
			{ TimedOrdersModel.TimedOrderStates.ACTIVE, UI_STATE_ACTIVE },
			{ TimedOrdersModel.TimedOrderStates.COOLDOWN, UI_STATE_COOLDOWN }
		};

		[SerializeField]
		private UILayout uiLayout;

		[SerializeField]
		private TMPro.TextMeshPro rushTimerLabel;
		[SerializeField]
		private TMPro.TextMeshPro rushButtonLabel;
		[SerializeField]
		private GameObject cooldownNotifContainer;
		[SerializeField]
		private UIButton rushCooldownButton;

		/// <summary>
		/// Includes inactive children; entry i is bound to OrderSetModels[i].
		/// </summary>
		private TimedOrdersWorldMenuUIEntry[] orderEntries;
		private UIStateController uiStatecontroller;

		private TimedOrdersModel timedOrdersModel;

		/// <summary>
		/// Set only by SetupRushLabels; while it is null the rush button does nothing.
		/// </summary>
		private WorldTimerManager.WorldTimer orderTimer;

		/// <summary>
		/// Set by TIMED_ORDER_COMPLETED, used and cleared by OnTimedOrderModified during cooldown,
		/// and also cleared when an order starts.
		/// </summary>
		private bool timedOrderComplete;

		public void Init()
		{
			timedOrdersModel = TimedOrdersManager.Instance.TimedOrdersModel;

			uiStatecontroller = GetComponent<UIStateController>();

			orderEntries = GetComponentsInChildren<TimedOrdersWorldMenuUIEntry>(true);

			ChangeUIState(TimedOrderStateToUIStateMap[timedOrdersModel.TimedOrderState]);

			// The count is checked before any entry is initialized, so a mismatch throws before
			// anything is bound.
			if (orderEntries.Length != timedOrdersModel.OrderSetModels.Count)
			{
				throw new ArgumentOutOfRangeException("The number of timed order entries must match the number of order set models");
			}

			for (int i = 0; i < timedOrdersModel.OrderSetModels.Count; ++i)
			{
				orderEntries[i].Init(timedOrdersModel.OrderSetModels[i]);
				orderEntries[i].UIStateChangedEvent += OnOrderEntryUIStateChanged;
			}

			UpdateUILayout();

			// Opening during cooldown needs the rush labels at once, since no modified event will
			// arrive to set them up.
			if (timedOrdersModel.TimedOrderState == TimedOrdersModel.TimedOrderStates.COOLDOWN)
			{
				SetupRushLabels();

				// Make sure we don't show the cool-down notif container when we're waiting for a world animation to finish playing so the end order visuals are clean
				if (BuildingManager.TimedOrdersBuilding.PlayingCollectionAnimation)
				{
					cooldownNotifContainer.gameObject.SetActive(false);
				}
			}

			TimedOrdersManager.Instance.TimedOrdersModifiedEvent += OnTimedOrderModified;
			GlobalEventDispatcher.Subscribe("TIMED_ORDER_COMPLETED", this, true);
			GlobalEventDispatcher.Subscribe("TIMED_ORDER_COLLECTION_ANIMATION_FINISHED", this, true);
		}

		public override void Dispose()
		{
			base.Dispose();

			foreach (TimedOrdersWorldMenuUIEntry entry in orderEntries)
			{
				entry.UIStateChangedEvent -= OnOrderEntryUIStateChanged;
				entry.Dispose();
			}

			orderEntries = null;

			TimedOrdersManager.Instance.TimedOrdersModifiedEvent -= OnTimedOrderModified;
			GlobalEventDispatcher.Unsubscribe("TIMED_ORDER_COMPLETED", this);
			GlobalEventDispatcher.Unsubscribe("TIMED_ORDER_COLLECTION_ANIMATION_FINISHED", this);
		}

		/// <summary>
		/// Both events are subscribed in Init and unsubscribed in Dispose.
		/// </summary>
		public void HandleEvent(string eventType, object eventData)
		{
			switch (eventType)
			{
				case "TIMED_ORDER_COMPLETED":
					timedOrderComplete = true;
					break;
				// The cooldown container was hidden in Init or OnTimedOrderModified; it is shown
				// again only after the model has been reloaded.
				case "TIMED_ORDER_COLLECTION_ANIMATION_FINISHED":
					// Make sure we don't show the cool-down notif container when we're waiting for a world animation to finish playing so the end order visuals are clean
					if (TimedOrdersManager.Instance.TimedOrdersModel.TimedOrderState == TimedOrdersModel.TimedOrderStates.COOLDOWN)
					{
						UpdateTimedOrdersModel();

						cooldownNotifContainer.gameObject.SetActive(true);
						UpdateUILayout();
					}
					break;
			}
		}

		/// <summary>
		/// Each state change also repositions the layout, because the state can change which
		/// elements are visible.
		/// </summary>
		private void ChangeUIState(string newState)
		{
			uiStatecontroller.ChangeState(newState);

			UpdateUILayout();
		}

		private void OnOrderEntryUIStateChanged()
		{
			UpdateUILayout();
		}

		private void UpdateUILayout()
		{
			uiLayout.Reposition();
		}

		private void UpdateOrderEntryModels()
		{
			for (int i = 0; i < timedOrdersModel.OrderSetModels.Count; i++)
			{
				orderEntries[i].OrderSetModel = timedOrdersModel.OrderSetModels[i];
			}
		}

		/// <summary>
		/// Does nothing if the timer id has no timer. Otherwise it creates a countdown ending
		/// SecondsRemaining from now and fills the labels at once, rather than waiting for the
		/// first tick.
		/// </summary>
		private void SetupRushLabels()
		{
			this.orderTimer = WorldTimerManager.GetTimer(timedOrdersModel.TimerId);

			if (this.orderTimer == null)
			{
				return;
			}

			CountdownController.CreateCountdown(TIMED_ORDERS_UI_COUNTDOWN_TIMER, ServerTimestampManager.GetNow().AddSeconds((double)this.orderTimer.SecondsRemaining), OnUpdateRushLabels);

			DateTime time = ServerTimestampManager.Now.AddSeconds((double)this.orderTimer.SecondsRemaining);
			OnUpdateRushLabels(null, time - ServerTimestampManager.Now);
		}

		private void UpdateTimedOrdersModel()
		{
			timedOrdersModel = TimedOrdersManager.Instance.TimedOrdersModel;

			ChangeUIState(TimedOrderStateToUIStateMap[timedOrdersModel.TimedOrderState]);

			UpdateOrderEntryModels();
		}

		public void OnStartTimedOrderButtonClicked()
		{
			TimedOrdersManager.Instance.StartTimedOrder();

			timedOrdersModel = TimedOrdersManager.Instance.TimedOrdersModel;

			ChangeUIState(TimedOrderStateToUIStateMap[timedOrdersModel.TimedOrderState]);

			UpdateOrderEntryModels();

			timedOrderComplete = false;
		}

		/// <summary>
		/// Prices the remaining cooldown in whole seconds. If the player cannot afford it, nothing
		/// happens; the confirm tooltip appears only when ConfirmGemSpend is set and the cost is
		/// above 0.
		/// </summary>
		public void OnRushCooldownButtonClicked()
		{
			if (this.orderTimer == null)
			{
				return;
			}

			DateTime time = ServerTimestampManager.Now.AddSeconds((double)this.orderTimer.SecondsRemaining);
			TimeSpan remainingDuration = time - ServerTimestampManager.Now;

			// Estimate the cost
			int estimatedCost = EconomyManager.GetRushCost("timed-order-cooldown", (long)remainingDuration.TotalSeconds);

			// Do we have enough?
			if (Utils.UIUtil.PremiumCurrencyAvailable(estimatedCost))
			{
				if (PlayerModel.Instance.ConfirmGemSpend && estimatedCost > 0)
				{
					TooltipManager.ShowGemSpendConfirmTooltip(rushCooldownButton.transform, TooltipManager.TooltipShowSide.TOP, OnConfirmRushCooldown);
				}
				else
				{
					OnConfirmRushCooldown();
				}
			}
		}

		/// <summary>
		/// Recomputes the cost at confirmation time, so the charge reflects the time left when the
		/// player confirms.
		/// </summary>
		private void OnConfirmRushCooldown()
		{
			DateTime time = ServerTimestampManager.Now.AddSeconds((double)this.orderTimer.SecondsRemaining);
			TimeSpan remainingDuration = time - ServerTimestampManager.Now;

			// Estimate the cost
			int estimatedCost = EconomyManager.GetRushCost("timed-order-cooldown", (long)remainingDuration.TotalSeconds);
			
			// Consume the premium currency
			PlayerModel.Instance.CurrencyConsume("premium", estimatedCost).Apply();
		
			TimedOrdersManager.Instance.RushCooldown();

			OnStartTimedOrderButtonClicked();

		}

		/// <summary>
		/// Destroys the old countdown before any new one is set up, so only one countdown with this
		/// key exists.
		/// </summary>
		private void OnTimedOrderModified()
		{
			UpdateTimedOrdersModel();

			CountdownController.DestroyCountdown(TIMED_ORDERS_UI_COUNTDOWN_TIMER);

			// setup the rush labels if the state has changed to COOLDOWN
			if (timedOrdersModel.TimedOrderState == TimedOrdersModel.TimedOrderStates.COOLDOWN)
			{
				SetupRushLabels();

				// Show the complete state on the entries if the timed order was completed
				if (timedOrderComplete)
				{
					foreach (TimedOrdersWorldMenuUIEntry entry in orderEntries)
					{
						entry.ChangeUIState("Complete");
					}

					cooldownNotifContainer.gameObject.SetActive(false);

					timedOrderComplete = false;
				}
			}
		}

		/// <summary>
		/// Called by the countdown on each tick and once by SetupRushLabels. The cost uses the
		/// remaining seconds cut to an int; a cost of 0 or less shows the free text.
		/// </summary>
		private void OnUpdateRushLabels(object key, TimeSpan timeRemaining)
		{
			rushTimerLabel.text = RichTextUtils.TimerString(timeRemaining);

			int estimatedCost = EconomyManager.GetRushCost("timed-order-cooldown", (int)timeRemaining.TotalSeconds);

			// Only set the text to the estimated cost if it's > 0, otherwise set the text to free
			if (estimatedCost > 0)
			{
				rushButtonLabel.text = LocalizationUtils.Get("start-now-value-icon", new Dictionary<string, string> { { "{ICON}", "hard-currency-icon" }, { "{VALUE}", estimatedCost.ToString() } });
			}
			else
			{
				rushButtonLabel.text = LocalizationUtils.Get("start-now-free");
			}
		}
	}
}
