/*
 * Shows the shared timed-orders state on one building: a status label with "ready" text or a
 * countdown, one flag and one order container per order set, bay animations, and a cooldown
 * object. When a filled order set's reward is granted, a chain of callbacks plays the collection
 * sequence. The flag opens and the balloon enters, then the crates fly to hover targets and on to
 * the balloon, and finally the balloon exits and the next order set starts. Init subscribes to
 * global dispatcher events and TimedOrdersManager events, and Dispose removes the same
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Core;
using TMPro;
using Talrora.Managers;
using Talrora.DataModel;
using Talrora.DataModel.Buildings;
using Talrora.Utils;

namespace Talrora.GameStates.World.Buildings
{
	public class TimedOrdersBuilding : BaseBuilding, IEventHandler
	{
		private       TMPro.TextMeshPro                orderStatusLabel;
		private       TimedOrdersBuildingOrderContainer[] orderContainers;
		private       TimedOrdersBuildingFlag[]        orderSetFlags;
		private       TimedOrdersBuildingBalloon       balloon;
		private       TimedOrdersCrateHoverContainer   crateHoverContainer;
		/// <summary>
		/// Stored by OnFilledOrderSetRewardGranted so that the later balloon and bay callbacks know
		/// which set's containers and Id to use.
		/// </summary>
		private       TimedOrdersOrderSetModel     	   lastFilledOrderSet;
		private       Transform                        tempCooldownObject;
		/// <summary>
		/// Per-sequence counters, reset before the crates start moving; the third arrival triggers
		/// the next step.
		/// </summary>
		private       int                              numCratesReachedHoverTarget;
		private       int                              numCratesReachedBalloon;

		/// <summary>
		/// Cleared only when the collection sequence ends; it is set to true only through the
		/// public setter.
		/// </summary>
		private       bool                             playingCollectionAnimation;
		public        System.Action                     TimedOrderCratesCreatedEvent;

		private const string ORDER_STATUS_LABEL_NAME                 = "OrderStatusLabel";
		private const string TIMED_ORDERS_BUILDING_COUNTDOWN_TIMER   = "TimedOrdersBuildingCountdownTimer";
		private const float  LOWER_FLAGS_STAGGER_TIME                = 0.2f;
		private const string ANIM_BAY_OPEN                           = "bay_open_{0}";
		private const string ANIM_BAY_OPEN_IDLE                      = "bay_open_idle_{0}";
		private const string ANIM_BAY_CLOSE                          = "bay_close_{0}";
		private const string TEMP_COOLDOWN_OBJECT 					 = "Cooldown";

		public TimedOrdersBuilding() : base() {}

		public override void Init(BaseBuildingModel model, string buildingType, bool isNewBuilding)
		{
			base.Init(model, buildingType, isNewBuilding);

			GlobalEventDispatcher.Subscribe("TIMED_ORDER_REWARD_GRANTED", this);
			GlobalEventDispatcher.Subscribe("PLACEABLE_ROTATED_EVENT", this);

			// Init status label
			orderStatusLabel = TransformUtils.FindTransformWithName(CachedTransform, ORDER_STATUS_LABEL_NAME).GetComponent<TextMeshPro>();
			TimedOrdersManager.Instance.TimedOrdersStartedEvent  += OnTimedOrderStarted;
			TimedOrdersManager.Instance.TimedOrdersModifiedEvent += OnTimedOrderModified;
			UpdateOrderStatusLabel();

			TimedOrdersModel timedOrdersModel = TimedOrdersManager.Instance.TimedOrdersModel;

			// Fix for player claim / order start race condition
			TimedOrdersManager.Instance.CheckUpdateOrderSets();

			tempCooldownObject = TransformUtils.FindTransformWithName(transform, TEMP_COOLDOWN_OBJECT);
					
			// Init balloon
			balloon = GetComponentInChildren<TimedOrdersBuildingBalloon>(true);
			balloon.gameObject.SetActive(false);

			// Init Crate Hover Container
			crateHoverContainer = GetComponentInChildren<TimedOrdersCrateHoverContainer>(true);

			// Get flags
			orderSetFlags    = GetComponentsInChildren<TimedOrdersBuildingFlag>(true);
			// Flags and containers are matched to order sets by index, so each array must have at
			// least as many entries as OrderSetModels.
			for (int i = 0; i < timedOrdersModel.OrderSetModels.Count; i++)
			{
				orderSetFlags[i].Init(timedOrdersModel.OrderSetModels[i]);
			}
			
			// Init order containers
			orderContainers = GetComponentsInChildren<TimedOrdersBuildingOrderContainer>();
			for (int i = 0; i < timedOrdersModel.OrderSetModels.Count; i++)
			{
				orderContainers[i].Init(timedOrdersModel.OrderSetModels[i], false);
			}


			// When the orders are ready, each already-filled set's bay is shown in its open idle
			// state.
			if (timedOrdersModel.TimedOrderState == TimedOrdersModel.TimedOrderStates.READY)
			{
				for (int i = 0; i < timedOrdersModel.OrderSetModels.Count; i++)
				{
					if (timedOrdersModel.OrderSetModels[i].OrderSetState == TimedOrdersOrderSetModel.States.Filled)
					{
						tempCooldownObject.gameObject.SetActive(false);
						string animName = string.Format(ANIM_BAY_OPEN_IDLE, timedOrdersModel.OrderSetModels[i].Id);
						TryPlayAnimation(animName, animName, true);
					}
				}
			}

			// This sets the final cooldown visibility from the state, whatever the loop above did.
			tempCooldownObject.gameObject.SetActive(timedOrdersModel.TimedOrderState == TimedOrdersModel.TimedOrderStates.COOLDOWN);


			UpdateOrderStatusLabelOrientation();
		}

		public override void Dispose()
		{
			// base.Dispose runs before the unsubscribes. orderContainers is nulled afterwards, so
			// the crate queries below must not be used after disposal.
			base.Dispose();

			GlobalEventDispatcher.Unsubscribe("TIMED_ORDER_REWARD_GRANTED", this);
			GlobalEventDispatcher.Unsubscribe("PLACEABLE_ROTATED_EVENT", this);
			TimedOrdersManager.Instance.TimedOrdersStartedEvent  -= OnTimedOrderStarted;
			TimedOrdersManager.Instance.TimedOrdersModifiedEvent -= OnTimedOrderModified;

			DestroyAllCrates();
			orderContainers = null;
		}
		
		public void HandleEvent(string eventType, object eventData)
		{
			switch (eventType)
			{
				case "TIMED_ORDER_REWARD_GRANTED":
					OnFilledOrderSetRewardGranted(eventData as TimedOrdersOrderSetModel);
					break;
				case "PLACEABLE_ROTATED_EVENT":
					// Rotation events from other placeables are ignored.
					if(eventData != null && eventData is Placeable && this.placeable == (Placeable)eventData)
					{
						UpdateOrderStatusLabelOrientation();
					}
					break;
			}
		}
		
		private void UpdateOrderStatusLabel()
		{
			// Any previous countdown with this key is removed first, so at most one is live.
			CountdownController.DestroyCountdown(TIMED_ORDERS_BUILDING_COUNTDOWN_TIMER);

			TimedOrdersModel timedOrdersModel = TimedOrdersManager.Instance.TimedOrdersModel;

			if (timedOrdersModel == null)
			{
				orderStatusLabel.text = string.Empty;
				return;
			}
				
			if (timedOrdersModel.TimedOrderState == TimedOrdersModel.TimedOrderStates.READY)
			{
				orderStatusLabel.text = LocalizationUtils.Get("ready_caps");
			}
			else
			{
				WorldTimerManager.WorldTimer worldTimer = WorldTimerManager.GetTimer(timedOrdersModel.TimerId);
				if (worldTimer == null)
				{
					orderStatusLabel.text = string.Empty; 
					return;
				}

				CountdownController.CreateCountdown(TIMED_ORDERS_BUILDING_COUNTDOWN_TIMER, ServerTimestampManager.GetNow().AddSeconds(worldTimer.SecondsRemaining), OnStatusTimerUpdate);
				// Fills the label immediately instead of waiting for the first countdown tick; the
				// TimeSpan equals the timer's remaining seconds.
				OnStatusTimerUpdate(null, ServerTimestampManager.Now.AddSeconds(worldTimer.SecondsRemaining) - ServerTimestampManager.Now);
			}
		}

		private void UpdateOrderStatusLabelOrientation()
		{
			// Copies the sign of the placeable's x scale (+1 or -1; Mathf.Sign gives 1 for 0) onto
			// the label's x scale and keeps its other axes.
			float placeableOrientationSign = Mathf.Sign(this.placeable.CachedTransform.localScale.x);		

			Vector3 localScale = this.orderStatusLabel.transform.localScale;
			localScale.x = placeableOrientationSign;
			this.orderStatusLabel.transform.localScale = localScale;
		}
		
		private void OnTimedOrderStarted()
		{
			UpdateOrderStatusLabel();
			StartNextOrderSet();
		}
		
		private void OnTimedOrderModified()
		{
			UpdateOrderStatusLabel();
			TimedOrdersModel timedOrdersModel = TimedOrdersManager.Instance.TimedOrdersModel;
			if (timedOrdersModel.TimedOrderState == TimedOrdersModel.TimedOrderStates.READY)
			{
				tempCooldownObject.gameObject.SetActive(false);
			}
		}
		
		private void OnFilledOrderSetRewardGranted(TimedOrdersOrderSetModel filledOrderSet)
		{
			lastFilledOrderSet = filledOrderSet;
			
			// Flags, containers and hover targets are addressed by the set's Index, and crate i
			// flies to hover target i.
			orderSetFlags[filledOrderSet.Index].PlayAnimation("Open");
			
			// A one-shot subscription; OnBalloonReachedEnterPosition removes it.
			balloon.EnteredEvent += OnBalloonReachedEnterPosition;
			balloon.PlayAnimation("Enter");
			
			numCratesReachedHoverTarget = 0;
			TimedOrdersBuildingOrderContainer orderContainer = orderContainers[filledOrderSet.Index];
			for (int i = 0; i < orderContainer.CrateContainers.Length; i++)
			{
				orderContainer.CrateContainers[i].ReachedHoverTargetEvent += OnCrateReachedHoverPosition;
				orderContainer.CrateContainers[i].AnimateCrateToHoverTarget(crateHoverContainer.HoverTargetTransforms[i]);
			}
			GlobalEventDispatcher.DispatchEvent("TIMED_ORDER_COLLECTION_ANIMATION_STARTED", null);
		}
		
		private void OnBalloonReachedEnterPosition()
		{
			balloon.EnteredEvent -= OnBalloonReachedEnterPosition;

			numCratesReachedBalloon = 0;
			TimedOrdersBuildingOrderContainer orderContainer = orderContainers[lastFilledOrderSet.Index];
			for (int i = 0; i < orderContainer.CrateContainers.Length; i++)
			{
				// The crates reuse the same arrival event for the second leg, with a different
				// handler.
				orderContainer.CrateContainers[i].ReachedHoverTargetEvent += OnCrateReachedBalloon;
				orderContainer.CrateContainers[i].AnimateCrateToBalloonTarget(balloon.CrateDestination);
			}

		}
		
		private void OnCrateReachedHoverPosition(TimedOrdersBuildingCrateContainer crateContainer)
		{
			// Each crate's handler is removed on arrival, so a crate counts once.
			crateContainer.ReachedHoverTargetEvent -= OnCrateReachedHoverPosition;
			
			if (++numCratesReachedHoverTarget >= 3)
			{
				crateHoverContainer.PlayHoverAnimation();
			}
		}
		
		private void OnCrateReachedBalloon(TimedOrdersBuildingCrateContainer crateContainer)
		{
			crateContainer.ReachedHoverTargetEvent -= OnCrateReachedBalloon;
			
			if (++numCratesReachedBalloon >= 3)
			{
				balloon.PlayAnimation("Exit");
				// The next set starts only after the third crate reaches the balloon.
				StartNextOrderSet();
				playingCollectionAnimation = false;
				GlobalEventDispatcher.DispatchEvent("TIMED_ORDER_COLLECTION_ANIMATION_FINISHED", null);
			}
		}
		
		private void StartNextOrderSet()
		{
			TimedOrdersModel timedOrdersModel = TimedOrdersManager.Instance.TimedOrdersModel;
			// In cooldown, the last filled set's bay closes, all crates are removed, the cooldown
			// object is shown and the flags are lowered. Otherwise the next fillable set is raised
			// and opened, and its crates are created with staggering. If no set is fillable,
			// nothing happens.
			if (timedOrdersModel.TimedOrderState == TimedOrdersModel.TimedOrderStates.COOLDOWN)
			{
				var animKey = string.Format(ANIM_BAY_CLOSE, lastFilledOrderSet.Id);
				TryPlayAnimation(animKey, animKey, true);
				DestroyAllCrates();
				tempCooldownObject.gameObject.SetActive(true);
				LowerFlags();
			}
			else
			{
				TimedOrdersOrderSetModel nextOrderSetModel = timedOrdersModel.GetNextFillableOrderSetModel();
				if (nextOrderSetModel != null)
				{
					int orderSetModelIndex = timedOrdersModel.GetOrderSetModelIndex(nextOrderSetModel);

					orderSetFlags[orderSetModelIndex].PlayAnimation("Enter");
					string animKey = string.Format(ANIM_BAY_OPEN, nextOrderSetModel.Id);
					TryPlayAnimation(animKey, animKey, true);

					TimedOrdersOrderSetModel nextFillableOrderSetModel = timedOrdersModel.GetNextFillableOrderSetModel();
					CreateOrderCrates(nextFillableOrderSetModel, staggerCrateCreation:true);

				}
			}
		}
		
		private void LowerFlags()
		{
			// The flags lower from last to first, each starting later. With three flags, index 2
			// waits 0s, index 1 waits 0.2s and index 0 waits 0.4s.
			int count = orderSetFlags.Length - 1;
			for (int i = count; i >= 0; i--)
			{
				var delay = (count - i) * LOWER_FLAGS_STAGGER_TIME;
				orderSetFlags[i].PlayDelayedAnimation(delay, "Exit");
			}
		}
		
		private void OnStatusTimerUpdate(object key, TimeSpan timeRemaining)
		{
			orderStatusLabel.text = RichTextUtils.TimerString(timeRemaining);
		}

		public void CreateOrderCrates(TimedOrdersOrderSetModel orderSetModel, bool staggerCrateCreation)
		{
			// Existing crates are cleared even when the model is null or its index is out of
			// range.
			DestroyAllCrates();

			if (orderSetModel == null)
				return;

			int orderSetModelIndex = TimedOrdersManager.Instance.TimedOrdersModel.GetOrderSetModelIndex(orderSetModel);

			if (orderSetModelIndex < 0 || orderSetModelIndex >= TimedOrdersManager.Instance.TimedOrdersModel.OrderSetModels.Count)
				return;

			// The handler is attached before Init, so it is already in place whenever the
			// container raises the event.
			orderContainers[orderSetModelIndex].CratesCreatedEvent += OnCratesCreated;
			orderContainers[orderSetModelIndex].Init(orderSetModel, staggerCrateCreation);
		}

		private void OnCratesCreated(TimedOrdersBuildingOrderContainer orderContainer)
		{
			// A one-shot handler; it forwards the event to TimedOrderCratesCreatedEvent
			// subscribers.
			orderContainer.CratesCreatedEvent -= OnCratesCreated;
			if (TimedOrderCratesCreatedEvent != null)
			{
				TimedOrderCratesCreatedEvent();
			}
		}

		private void DestroyAllCrates()
		{
			foreach (TimedOrdersBuildingOrderContainer orderContainer in orderContainers)
			{
				orderContainer.Dispose();
			}
		}


		/// <summary>
		/// Scans containers in order and then their crates, returning the first existing crate
		/// whose cargo isn't filled, or null.
		/// </summary>
		public WorldTimedOrderCrate GetFirstFillableCrate()
		{
			foreach (TimedOrdersBuildingOrderContainer orderContainer in orderContainers)
			{
				foreach (TimedOrdersBuildingCrateContainer container in orderContainer.CrateContainers)
				{
					if (container.Crate != null && !container.CargoModel.Filled)
					{
						return container.Crate;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns an empty list when no crate exists.
		/// </summary>
		public List<WorldTimedOrderCrate> GetAllCrates()
		{
			List<WorldTimedOrderCrate> crates = new List<WorldTimedOrderCrate>();
			foreach (TimedOrdersBuildingOrderContainer orderContainer in orderContainers)
			{
				foreach (TimedOrdersBuildingCrateContainer container in orderContainer.CrateContainers)
				{
					if (container.Crate != null)
					{
						crates.Add(container.Crate);
					}
				}
			}
			return crates;
		}

		/// <summary>
		/// Uses the same filter as GetFirstFillableCrate, but returns null instead of an empty list
		/// when no crate is fillable.
		/// </summary>
		public List<WorldTimedOrderCrate> GetAllFillableCrates()
		{
			List<WorldTimedOrderCrate> crates = null;
			foreach (TimedOrdersBuildingOrderContainer orderContainer in orderContainers)
			{
				foreach (TimedOrdersBuildingCrateContainer container in orderContainer.CrateContainers)
				{
					if (container.Crate != null && !container.CargoModel.Filled)
					{
						if (crates == null)
						{
							crates = new List<WorldTimedOrderCrate>();
						}
						crates.Add(container.Crate);
					}
				}
			}
			return crates;
		}

		/// <summary>
		/// Counts the crates that GetAllFillableCrates would return.
		/// </summary>
		public int GetNumFillableCrates()
		{
			int count = 0;
			foreach (TimedOrdersBuildingOrderContainer orderContainer in orderContainers)
			{
				foreach (TimedOrdersBuildingCrateContainer container in orderContainer.CrateContainers)
				{
					if (container.Crate != null && !container.CargoModel.Filled)
					{
						count++;
					}
				}
			}
			return count;
		}
		
		public TimedOrdersBuildingBalloon Balloon
		{
			get { return balloon; }
		}
		
		public bool PlayingCollectionAnimation
		{
			get { return playingCollectionAnimation; }
			set { playingCollectionAnimation = value; }
		}
	}
}
