using Talrora.Cutscenes;
using System;
using System.Linq;
using UnityEngine;
using Talrora.Utils;
using Talrora.Managers;
using Talrora.GameStates.World.Actions;
using Talrora.GameStates.World.Buildings;
using Talrora.DataModel;
using System.Collections.Generic;
using Core;

namespace Talrora.GameStates.World
{
    /// <summary>
    /// Animated UI widget shown when the player's storage changes.
    /// </summary>
    [RequireComponent(typeof(CutsceneController))]
    public class StorageDeltaWidget : MonoBehaviour
    {

        #region Members

        /// <summary>
        /// UPGRADE_READY is sticky: ChangeState leaves it only for EXIT or HIDDEN, and while in it
        /// the idle countdown is suspended.
        /// </summary>
        public enum State
        {
            HIDDEN,
            IDLE,
            ENTER,
            EXIT,
            UPGRADE_READY
        }

        public const string ENTER = "HudStorageAnimIn";
        public const string EXIT = "HudStorageAnimOut";
        public const string HIT_REACT = "HudStorageDooberHit";

        #region UI Variables

        [Header("UI")]
        [SerializeField]
        private UIProgressBar storageProgressBar;
        [SerializeField]
        private TMPro.TextMeshPro quantityLabel;
        [SerializeField]
        private UI2DSprite upgradeIcon;

        #endregion UI Variables

        #region Animation Variables

        [Header("Animations")]
        [SerializeField]
        private Animation storageAnimation;
        [SerializeField]
        private Utils.AnimatorProxy animatorProxy;
        [SerializeField]
        private ParticleSystem collectParticle;

        #endregion Animation Variables

        #region Constant Variables

        [Header("Constants")]
        [SerializeField]
        private float IdleTimerSeconds = 3.5f;

        #endregion Constant Variables

        /// <summary>
        /// Starts HIDDEN to match Init deactivating the game object.
        /// </summary>
        private State curState = State.HIDDEN;
        private CutsceneController cutsceneController;

        private bool stayInIdle = false;
        private bool idleTimerActive = false;
        private float curIdleTimerSeconds = 0.0f;
        private StorageBuilding storageBuilding = null;
        private List<ItemDeltaContext> queuedDeltas = new List<Talrora.DataModel.ItemDeltaContext>();
        private long currentValue;
        private long maxValue;

        #endregion Members

        #region Initialization

        /// <summary>
        /// Initialize widget controllers/managers/graphics.
        /// </summary>
        public void Init()
        {
            // Hidden at start so the visible state agrees with curState.
            gameObject.SetActive(false);

            cutsceneController = transform.GetComponent<CutsceneController>();
            // RequireComponent normally provides one; the fallback adds it if it is missing.
            if (cutsceneController == null)
            {
                cutsceneController = gameObject.AddComponent<CutsceneController>();
            }
            cutsceneController.Init();

            // Make sure collect particles are off to save resources
            collectParticle.gameObject.SetActive(false);

            // Set update callbacks
            InventoryManager.OnInventoryModified += OnInventoryUpdated;
            PlayerModel.Instance.CurrencyChangedEvent += OnCurrencyChanged;
        }

        /// <summary>
        /// Disposes of anything it can.
        /// </summary>
        public void Dispose()
        {
            StopIdleTimer();

            if (cutsceneController != null) {
                cutsceneController.Dispose();
                cutsceneController = null;
            }

            InventoryManager.OnInventoryModified -= OnInventoryUpdated;
            PlayerModel.Instance.CurrencyChangedEvent -= OnCurrencyChanged;
        }

        #endregion

        #region Update Loop

        /// <summary>
        /// Only used to handle stay in idle if requested.
        /// </summary>
        public void Update()
        {
            // Only used to handle stay in idle if requested.
            if (stayInIdle || !idleTimerActive)
                return;

            // Check if still in idle timer and we need to start exit
            curIdleTimerSeconds += Time.deltaTime;
            // With the default 3.5 s the widget exits 3.5 s after the last reset, counting only
            // frames where the timer is active and stayInIdle is off.
            if (curIdleTimerSeconds >= this.IdleTimerSeconds)
            {
                // Stop idle timer
                StopIdleTimer();

                // If we're idling then we need to exit, otherwise we're already in the middle
                //  of something else and will come back to IDLE again later.
                if (curState == State.IDLE)
                    ChangeState(State.EXIT);
            }
        }

        #endregion

        #region non-static Methods

        /// <summary>
        /// Sets the storage building this UI is for to keep track of when the building is to be upgraded
        /// </summary>
        public void SetBuilding(StorageBuilding building)
        {
            storageBuilding = building;
            CheckForStorageUpgradeability();
        }

        /// <summary>
        /// Moves from the current state to the specified storage widget state
        /// </summary>
        public void ChangeState(State newState)
        {
            // Ignoring repeats keeps ENTER and EXIT from subscribing their completion handler
            // twice.
            if (newState == curState)
                return;

            // UPGRADE_READY can only be moved to exiting or hidden.
            if (curState == State.UPGRADE_READY && newState != State.EXIT && newState != State.HIDDEN)
            {
                return;
            }

            curState = newState;
            switch (newState)
            {
                case State.UPGRADE_READY:
                    // Keeps the upgrade prompt up until it is hidden or exited; HideStorageWidget
                    // clears this flag.
                    stayInIdle = true;
                    upgradeIcon.gameObject.SetActive(true);
                    gameObject.SetActive(true);
                    break;
                case State.HIDDEN:
                    gameObject.SetActive(false);
                    break;
                case State.IDLE:
                    gameObject.SetActive(true);
                    break;
                case State.ENTER:
                    gameObject.SetActive(true);
                    // Each completion handler unsubscribes itself, so every entry into ENTER or
                    // EXIT adds exactly one subscription.
                    animatorProxy.AnimationComplete += OnEnterAnimComplete;
                    storageAnimation.Play(ENTER);
                    // Particles are switched off on entry; PlayHitReact turns them back on.
                    collectParticle.gameObject.SetActive(false);
                    break;
                case State.EXIT:
                    gameObject.SetActive(true);
                    animatorProxy.AnimationComplete += OnExitAnimComplete;
                    storageAnimation.Play(EXIT);
                    break;
            }
        }

        /// <summary>
        /// Callback for when the animation controller reports the entering animation has finished.
        /// </summary>
        private void OnEnterAnimComplete(string animationName)
        {
            animatorProxy.AnimationComplete -= OnEnterAnimComplete;
            // If the widget moved to UPGRADE_READY during the enter animation this change is
            // refused; the timer still starts, but Update ignores it while stayInIdle is set.
            ChangeState(State.IDLE);

            StartIdleTimer();
        }

        /// <summary>
        /// Callback for when the animation controller reports the exiting animation has finished.
        /// </summary>
        private void OnExitAnimComplete(string animationName)
        {
            animatorProxy.AnimationComplete -= OnExitAnimComplete;
            ChangeState(State.HIDDEN);
        }

        /// <summary>
        /// Resets the idle timer to keep track of the timer until we hide the storage UI.
        /// </summary>
        private void ResetIdleTimer()
        {
            // Stopping zeroes the elapsed time, so the countdown restarts from the full duration.
            StopIdleTimer();
            StartIdleTimer();
        }

        /// <summary>
        /// Starts the idle timer.
        /// </summary>
        private void StartIdleTimer()
        {
            // Leaves the elapsed time as is; the only path that deactivates the timer also zeroes
            // it.
            this.idleTimerActive = true;
        }

        /// <summary>
        /// Stops the idle timer.
        /// </summary>
        private void StopIdleTimer()
        {
            curIdleTimerSeconds = 0.0f;
            this.idleTimerActive = false;
        }

        #endregion

        #region non-static Methods

        /// <summary>
        /// Gets the currnet state of the storage widget.
        /// </summary>
        public State CurrentState
        {
            get
            {
                return curState;
            }
        }

        /// <summary>
        /// Enqueues a delta so the widget can visually apply it to itself.
        /// </summary>
        public void EnqueueDelta(ItemDeltaContext context)
        {
            if (context != null)
            {
                context.Applied += OnItemDeltaContextApplied;
                queuedDeltas.Add(context);
            }
        }

        /// <summary>
        /// Updates the state of the widget to reflect the current storage value
        /// </summary>
        public void UpdateState(long curValue, long maxValue)
        {
            this.currentValue = curValue;
            this.maxValue = maxValue;

            // Queued deltas give way to the given values; their Applied callbacks later fail the
            // Contains check and are ignored.
            this.queuedDeltas.Clear();
            UpdateVisualState(curValue, maxValue);
        }

        /// <summary>
        /// Updates the visual state of the widget to reflect the given storage value.
        /// </summary>
        private void UpdateVisualState(long curValue, long maxValue)
        {
            // build fancy text
            string currentLabel = (curValue > maxValue) ? string.Format("<color=red>{0}</color>", curValue) : curValue.ToString();
            // Over-capacity counts are wrapped in a red rich-text tag: 120 of 100 shows
            // <color=red>120</color> over 100.
            quantityLabel.text = LocalizationUtils.Get("n-of-m",
                new Dictionary<string, string>()
                {
                    { "{NUMERATOR}", currentLabel },
                    { "{DENOMINATOR}", maxValue.ToString() }
                });

            // Not clamped here: 30 of 120 gives 0.25, 120 of 100 gives 1.2.
            float newBarValue = (float)curValue / (float)maxValue;
            storageProgressBar.value = newBarValue;

            // Check if we've reached full on storage yet
            if (curValue >= maxValue)
            {
                // At or over capacity the widget stays visible with the countdown stopped.
                stayInIdle = true;
                StopIdleTimer();
            }
            else
            {
                // Leaving full restarts the countdown so the widget hides a full idle period
                // later; this check must come before stayInIdle is cleared.
                if (stayInIdle)
                    ResetIdleTimer();

                stayInIdle = false;
            }
        }

        /// <summary>
        /// Displays the storage widget.
        /// </summary>
        public void Show()
        {
            // A visible idle widget only gets its countdown restarted; any other state plays the
            // enter animation, which ChangeState refuses while UPGRADE_READY.
            if (this.CurrentState != State.IDLE)
            {
                ChangeState(State.ENTER);
            }
            else
            {
                ResetIdleTimer();
            }
        }

        /// <summary>
        /// Callback for when the StorageDelta was clicked.
        /// Only allow itself to be pressed if the storage building is ready to be upgraded
        /// </summary>
        public void OnClicked()
        {
            // Clicks do nothing unless the building can be upgraded; SetBuilding must have been
            // called first.
            if (!Managers.StorageBuildingUpgradeManager.IsStorageBuildingReadyToUpgrade(storageBuilding.Model.GroupId))
            {
                return;
            }

            // Expects the current game state to be a WorldState.
            WorldState gameState = TalroraGameStateController.Instance.CurrentState as WorldState;

            //if already processing this action, don't do it again
            if (gameState.ActionStateMachine.CurrentState is IncreaseStorageAction)
                return;

            // HideStorageWidget is handed to the action as its storageIncreasedCallback.
            PropertyContainer propertyUpgradeBuildingActionContainer = new PropertyContainer(
                "storageBuilding", storageBuilding,
                "storageIncreasedCallback", (Action)HideStorageWidget
            );

            gameState.ActionStateMachine.HandleChangeAction(new IncreaseStorageAction(), propertyUpgradeBuildingActionContainer);
        }

        /// <summary>
        /// Checks if the storage building will have enough space to store whatever is currently in the player's inventory.
        /// If so, sets up the widget to show that it's ready to upgrade
        /// </summary>
        private void CheckForStorageUpgradeability()
        {
            if (storageBuilding == null)
                return;


            if (Managers.StorageBuildingUpgradeManager.IsStorageBuildingReadyToUpgrade(storageBuilding.Model.GroupId))
            {
                ChangeState(State.UPGRADE_READY);
            }
            else
            {
                upgradeIcon.gameObject.SetActive(false);

                // ChangeState never moves from UPGRADE_READY to IDLE, so the widget is hidden to
                // leave that state.
                if (curState == State.UPGRADE_READY)
                {
                    HideStorageWidget();
                }
            }
        }

        /// <summary>
        /// Handles what happens when an item's quantity (specifically the players) changes.
        /// </summary>
        private void OnInventoryUpdated(ItemDef.ItemType itemType, string itemId, long itemQuantity, ItemDeltaContext context)
        {
            CheckForStorageUpgradeability();
        }

        /// <summary>
        /// Callback for when an enqueued delta context is applied
        /// </summary>
        private void OnItemDeltaContextApplied(object sender, System.EventArgs e)
        {
            var context = (ItemDeltaContext)sender;
            context.Applied -= OnItemDeltaContextApplied;
            // Only contexts still queued count; those dropped by UpdateState are ignored.
            if (queuedDeltas.Contains(context))
            {
                queuedDeltas.Remove(context);
                currentValue += context.DeltaValue;
                UpdateVisualState(currentValue, maxValue);
            }
        }

        /// <summary>
        /// Callback for when any currency changes
        /// </summary>
        private void OnCurrencyChanged(CurrencyDeltaContext context)
        {
            CheckForStorageUpgradeability();
        }

        /// <summary>
        /// Hides the storage widget when the storage is to be completely removed from the view
        /// </summary>
        private void HideStorageWidget()
        {
            // HIDDEN is one of the two states allowed out of UPGRADE_READY, so this works from any
            // state.
            ChangeState(State.HIDDEN);
            stayInIdle = false;
            upgradeIcon.gameObject.SetActive(false);
        }

        public void PlayHitReact() {
            // Each hit restarts the idle countdown, keeping the widget up while doobers keep
            // arriving.
            ResetIdleTimer();

            // Reveal collect particles effect.
            collectParticle.gameObject.SetActive(true);
            // Rewinds the particle system so repeated hits replay the effect from the start.
            collectParticle.time = 0;
            collectParticle.Play();

            storageAnimation.Play(HIT_REACT);
        }

        #endregion

    }
}
