/*
 * Drives the player's interaction with the timed-orders building. On entry it picks a crate to
 * fill, moves the camera and attaches a loading panel that follows that crate. Clicks choose other
 * crates. When the panel reports a crate filled, the crate plays its fill sequence; then either
 * the order set is rewarded, or after a delay the next unfilled crate is selected and the panel
 * reappears once the camera has moved. selectedCrate, loadingPanel and crateTargetCameraDuration
 * are shared across these callbacks. OnEnter subscribes to manager and building events that OnExit
 * removes, and Complete stops pending delayed selections.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Core.AssetManager;
using Talrora.Managers;
using Talrora.Utils;
using Talrora.DataModel;
using Talrora.GameStates.World.Buildings;
using Talrora.Tracking;

namespace Talrora.GameStates.World.Actions {
public class ManageTimedOrdersBuildingAction : ManageBuildingAction {
	private const string LOCKBOX_REWARD_PREFIX = "lockbox";

	private NewOrderSystemLoadingPanel	loadingPanel;
	private WorldTimedOrderCrate		selectedCrate;
	/// <summary>
	/// Tween time for the next crate focus; set to the camera default on entry and after each
	/// next-crate move, and temporarily replaced by the panel's move duration.
	/// </summary>
	private float						crateTargetCameraDuration;
	private AutoFollowPositionUI		loadingPanelAutoFollow;
	/// <summary>
	/// Order set most recently completed in OnCrateFilled, kept so OnOrderSetRewardGranted can
	/// dispatch it after the lockbox menu reports the reward.
	/// </summary>
	private TimedOrdersOrderSetModel	currentFilledOrderSetModel;
	/// <summary>
	/// Handle of the pending DelayedSelectCrate run, so Complete can stop it.
	/// </summary>
	private Coroutine					delayedSelectCrateCoroutine;


	/// <summary>
	/// Camera offset and zoom used when no crate is selected on entry.
	/// </summary>
	Vector3		buildingCenterCameraOffset = new Vector3(-2.0f, 0.5f);
	float		buildingCenterCameraZoom = 0.3f;
	/// <summary>
	/// Seconds to wait after new crates are created before selecting the first fillable one.
	/// </summary>
	float		selectFirstCreatedCrateDelay = 0.5f;

	/// <summary>
	/// Camera framing used when focusing a crate; the panel itself floats loadingPanelOffset above
	/// the crate.
	/// </summary>
	Vector3		loadingPanelCameraOffset = new Vector3(-3.0f, 2.0f);
	Vector3		loadingPanelOffset = new Vector3(0, 2.8f, 0);
	float		loadingPanelCameraZoom = 0.45f;

	public override void OnEnter()
	{
		base.OnEnter();

		// False means the order is ACTIVE but no fillable crate was found, so the action ends at
		// once.
		if(!TryGetFillableCrate())
		{
			// There's nothing to do here
			Complete();
			return;
		}

		Owner.Container.HideHud(true, true, true);
		// Complete is passed as the menu's callback.
		Owner.Container.ShowTimedOrdersWorldMenu(Complete);

		crateTargetCameraDuration = WorldCamera.ActiveInstance.DefaultTweenDuration;

		// selectedCrate stays null when the order is not ACTIVE, so the camera frames the building
		// centre instead.
		if(selectedCrate != null)
		{
			InitializeLoadingPanel();
			TargetSelectedCrate(true);
		}
		else
		{
			WorldCamera.ActiveInstance.FocusOnTarget(BuildingManager.TimedOrdersBuilding.CachedTransform.position + buildingCenterCameraOffset, buildingCenterCameraZoom);
		}

		// Subscribed only past the early return; removing handlers that were never added is a
		// no-op for C# events, so OnExit may remove them regardless.
		TimedOrdersManager.Instance.TimedOrdersModifiedEvent += OnTimedOrderModified;
		BuildingManager.TimedOrdersBuilding.TimedOrderCratesCreatedEvent += OnWorldCratesCreated;
	}

	public override void Complete()
	{
		base.Complete();

		// Stop all coroutines
		if(delayedSelectCrateCoroutine != null)
		{
			MonoBehaviourProxy.Instance.StopCoroutine(delayedSelectCrateCoroutine);
			delayedSelectCrateCoroutine = null;
		}
		// Cancels the next-crate step that OnCrateFilled may have scheduled.
		Core.DelayedCallController.CancelCall(OnTargetNextCarDelayReached);
	}

	public override void OnExit()
	{
		base.OnExit();

		Owner.Container.HideTimedOrdersWorldMenu(true);
		Owner.Container.ShowHud(true, false);

		DestroyLoadingPanel();
		TimedOrdersManager.Instance.TimedOrdersModifiedEvent -= OnTimedOrderModified;
		BuildingManager.TimedOrdersBuilding.TimedOrderCratesCreatedEvent -= OnWorldCratesCreated;
	}

	public override void OnInputEvent(Core.InputEvents inputEvent, Core.InputManager.InputEventInfo inputEventInfo)
	{
		if(!handlesInput)
			return;

		switch(inputEvent)
		{
			case Core.InputEvents.Clicked:
				RaycastHit hit;
				// 1 << layer turns the layer index into a bit mask, e.g. layer 8 gives 256; a
				// click that hits nothing on that layer ends the action.
				if(!RaycastUtils.TryRaycastLayer(1 << LayerMask.NameToLayer("TimedOrdersBuilding"), inputEventInfo.Position, out hit))
				{
					Complete();
					return;
				}

				selectedCrate = GetCrateFromTransform(hit.transform);
				if(selectedCrate == null)
				{
					Complete();
					return;
				}

				// Clicking a filled crate leaves the camera and panel unchanged but still stores
				// it as selectedCrate.
				if(!selectedCrate.TimedOrderCargoModel.Filled)
				{
					TargetSelectedCrate(false);
					InitializeLoadingPanel();
				}
				break;
		}

		base.OnInputEvent(inputEvent, inputEventInfo);
	}

	private bool TryGetFillableCrate()
	{
		// Only use auto-select when we're in the ACTIVE state
		if(TimedOrdersManager.Instance.TimedOrdersModel.TimedOrderState != TimedOrdersModel.TimedOrderStates.ACTIVE)
			return true;

		// If we pressed a specific crate, use that one
		// Use InputManager's position rather than Input's as they can sometimes be out of sync
		Ray ray = WorldCamera.ActiveInstance.Camera.ScreenPointToRay(Core.InputManager.Instance.LastPosition);
		RaycastHit hit;
		if(RaycastUtils.TryRaycastLayer(1 << LayerMask.NameToLayer("TimedOrdersBuilding"), ray, out hit))
		{
			selectedCrate = GetCrateFromTransform(hit.transform);
			// A pressed crate that is already filled is discarded so the fallback below applies.
			if(selectedCrate != null && selectedCrate.TimedOrderCargoModel.Filled)
				selectedCrate = null;
		}

		// Otherwise use the first fillable one
		if(selectedCrate == null)
		{
			selectedCrate = BuildingManager.TimedOrdersBuilding.GetFirstFillableCrate();
			if(selectedCrate == null)
				return false;
		}

		return true;
	}

	private WorldTimedOrderCrate GetNextSelectableCrate(int searchDirection)
	{
		if(selectedCrate == null)
			return null;

		var crates = BuildingManager.TimedOrdersBuilding.GetAllCrates();
		// Steps from the current crate's index with wrap-around: with 4 crates and direction 1,
		// index 3 moves to 4 % 4 = 0; with direction -1, index 0 moves to -1 and becomes 3.
		int nextCrate = crates.IndexOf(selectedCrate);
		while(true)
		{
			nextCrate += searchDirection;

			// Deal with the wrap around
			if(nextCrate < 0)
			{
				nextCrate = crates.Count - 1;
			}
			else
			{
				nextCrate %= crates.Count;
			}

			if(crates[nextCrate] == selectedCrate)
				// We've gone all around and can't find a fillable crate
				return null;

			if(!crates[nextCrate].TimedOrderCargoModel.Filled)
				return crates[nextCrate];
		}
	}

	private void TargetSelectedCrate(bool moveCamera)
	{
		if(selectedCrate == null)
			return;

		if(moveCamera)
		{
			WorldCamera.ActiveInstance.FocusOnTarget(selectedCrate.transform.position + loadingPanelCameraOffset, loadingPanelCameraZoom, crateTargetCameraDuration);
		}
	}

	private void InitializeLoadingPanel()
	{
		if(selectedCrate == null)
			return;

		// The panel is created once and reused; later calls only retarget it and re-Init it with
		// the new crate's model.
		if(loadingPanel == null)
		{
			loadingPanel = AssetManager.Instance.Instantiate<GameObject>(NewOrderSystemLoadingPanel.ASSET_ID).GetComponent<NewOrderSystemLoadingPanel>();
			loadingPanel.CachedTransform.SetParent(WorldUI.Instance.transform, false);
			loadingPanelAutoFollow = NGUITools.AddMissingComponent<AutoFollowPositionUI>(loadingPanel.gameObject);
			loadingPanelAutoFollow.WorldSpaceFollowOffset = loadingPanelOffset;
		}

		loadingPanelAutoFollow.FollowTarget = selectedCrate.gameObject;

		loadingPanel.Init(new NewOrderSystemLoadingPanel.OrderRequirements
		{
			LoadTarget = selectedCrate.gameObject,
			OrderModel = selectedCrate.TimedOrderCargoModel,
			OrderFilledCallback = OnCrateFilled,
			DefaultUIState = "OnTopNoArrowsNoTrash"
		});
	}

	private void DestroyLoadingPanel()
	{
		if(loadingPanel != null)
		{
			// Dispose runs before the GameObject is destroyed, and the reference is cleared so a
			// later InitializeLoadingPanel builds a fresh panel.
			loadingPanel.Dispose();
			GameObject.Destroy(loadingPanel.gameObject);
			loadingPanel = null;
		}
	}

	private void OnCrateFilled(GameObject crateGO, List<IDeltaContext> rewardContextsToApply)
	{
		WorldTimedOrderCrate crate = crateGO.GetComponent<WorldTimedOrderCrate>();
		crate.TimedOrderCargoModel.Filled = true;

		// Set RewardContext for this crate so that we can spawn the doobers
		// when the animation has completed
		crate.RewardContextsToApply = rewardContextsToApply;

		// Play the animation then spawn the doobers when it has completed
		crate.FillAnimationCompleteEvent += OnCrateFillAnimationComplete;
		crate.PlayFillSequence();

		// When the set is complete the panel is destroyed rather than moved on; otherwise it is
		// hidden for TargetNextOrderDelay seconds before OnTargetNextCarDelayReached picks the
		// next crate.
		if(crate.TimedOrderCargoModel.OrderSetModel.Filled)
		{
			currentFilledOrderSetModel = crate.TimedOrderCargoModel.OrderSetModel;

			TimedOrdersManager.Instance.OrderSetFilled(currentFilledOrderSetModel);
			GrantReward(crate);

			DestroyLoadingPanel();

			// Check if the whole timed order is fulfilled
			if(TimedOrdersManager.Instance.TimedOrdersModel.Filled)
			{
				// give the mega-reward
				TimedOrdersManager.Instance.CompleteTimedOrder();
			}

			// track
			ActionTracker.Track("timed-order-filled", 1L);
		}
		else
		{
			// do delay cooldown
			loadingPanel.gameObject.SetActive(false);
			Core.DelayedCallController.DelayCall(loadingPanel.TargetNextOrderDelay, OnTargetNextCarDelayReached, false);
		}
	}

	public TimedOrdersBuilding Building
	{
		get
		{
			// as yields null when building is not a TimedOrdersBuilding.
			return building as TimedOrdersBuilding;
		}
	}

	/// <summary>
	/// SelectNextCrate(1) searches forward; if every other crate is filled it keeps the current
	/// crate, and the hidden panel is still shown again after the wait.
	/// </summary>
	private void OnTargetNextCarDelayReached()
	{
		// Set the camera duration based on the loading panel
		if(loadingPanel != null)
			crateTargetCameraDuration = loadingPanel.TargetNextOrderCameraMoveDuration;

		// Find the next fillable crate
		SelectNextCrate(1);

		// Wait for the camera to tween
		Core.DelayedCallController.DelayCall(crateTargetCameraDuration, OnNextCarTargeted, false);
	}

	private void OnNextCarTargeted()
	{
		// Reset the camera speed back to default
		crateTargetCameraDuration = WorldCamera.ActiveInstance.DefaultTweenDuration;

		// Now that the camera has resumed its default tween speed, show the next panel
		if(loadingPanel != null)
			loadingPanel.gameObject.SetActive(true);
	}

	private void SelectNextCrate(int searchDirection)
	{
		var nextCrate = GetNextSelectableCrate(searchDirection);
		if(nextCrate == null)
			return;

		selectedCrate = nextCrate;
		TargetSelectedCrate(false);
		InitializeLoadingPanel();
	}

	private void OnCrateFillAnimationComplete(WorldTimedOrderCrate crate)
	{
		// Unsubscribes first so a handler added on a later fill of the same crate runs only once.
		crate.FillAnimationCompleteEvent -= OnCrateFillAnimationComplete;

		// The crate's world position is converted once; each doober then gets its own randomized
		// start point around it.
		Vector3 doobersSpawnPosition = DooberManager.WorldSpaceToUISpace(crate.transform.position);
		if(crate.RewardContextsToApply != null)
		{
			foreach (IDeltaContext deltaContext in crate.RewardContextsToApply)
			{
				// Only XP and currency contexts spawn doobers; other context types are skipped.
				if(deltaContext is XpDeltaContext)
				{
					DooberManager.Instance.AddXPDoober(deltaContext, null, "xp-icon", DooberManager.RandomizeUIStartPoint(doobersSpawnPosition));
				}
				else if(deltaContext is CurrencyDeltaContext)
				{
					DooberManager.Instance.AddSoftCurrencyDoober(deltaContext, null, "soft-currency-icon", DooberManager.RandomizeUIStartPoint(doobersSpawnPosition), WorldUI.Instance.GetSoftCurrencyIconTransform());
				}
			}
			// Cleared so the same rewards are not spawned again.
			crate.RewardContextsToApply.Clear();
		}
	}

	private void OnTimedOrderModified()
	{	
		var timedOrderModel = TimedOrdersManager.Instance.TimedOrdersModel;
		// Leaving the ACTIVE state for COOLDOWN or READY removes the panel.
		if(timedOrderModel.TimedOrderState == TimedOrdersModel.TimedOrderStates.COOLDOWN ||
			timedOrderModel.TimedOrderState == TimedOrdersModel.TimedOrderStates.READY)
		{
			DestroyLoadingPanel();
		}
	}

	private WorldTimedOrderCrate GetCrateFromTransform(Transform transform)
	{
		if(transform == null)
			return null;

		WorldTimedOrderCrate crate = null;
		// Walks from the hit transform up through its parents, so a hit on a crate's child
		// collider still finds the crate.
		do
		{
			crate = transform.GetComponent<WorldTimedOrderCrate>();
			if(crate != null)
				return crate;

			transform = transform.parent;
		}while(transform != null);

		return null;
	}

	private void OnWorldCratesCreated()
	{
		delayedSelectCrateCoroutine = MonoBehaviourProxy.Instance.StartCoroutine(DelayedSelectCrate());
	}

	private IEnumerator DelayedSelectCrate()
	{
		yield return new WaitForSeconds(selectFirstCreatedCrateDelay);

		// Cleared first so Complete does not try to stop a coroutine that has already resumed.
		delayedSelectCrateCoroutine = null;
		// GetFirstFillableCrate may return null; TargetSelectedCrate and InitializeLoadingPanel
		// then do nothing.
		selectedCrate = BuildingManager.TimedOrdersBuilding.GetFirstFillableCrate();
		TargetSelectedCrate(true);
		InitializeLoadingPanel();
	}

	private void GrantReward(WorldTimedOrderCrate crate)
	{
		TimedOrdersOrderSetModel ordersSetModel = crate.TimedOrderCargoModel.OrderSetModel;
		WorldUI.Instance.ShowLockboxRevealMenu(ordersSetModel.RewardId, OnOrderSetRewardGranted, "timedorderbuilding", "Tier completion", crate.TimedOrderCargoModel.GetTrackingSource());
		BuildingManager.TimedOrdersBuilding.PlayingCollectionAnimation = true;
	}

	private void OnOrderSetRewardGranted()
	{
		// Dispatches the order set saved in OnCrateFilled, then closes the reveal menu.
		Core.GlobalEventDispatcher.DispatchEvent("TIMED_ORDER_REWARD_GRANTED", currentFilledOrderSetModel);
		WorldUI.Instance.HideLockboxRevealMenu();
	}
}
}
