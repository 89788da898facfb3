/*
 * Runs one car of a train. Awake finds the highlight and shadow, spawns this car's crate as a
 * child and sets up a box collider. Init binds the car to a TrainCarModel, resumes any cooldown
 * timer and subscribes to inventory changes so that the crate's request display can refresh.
 * Trashing an order starts a WorldTimerManager cooldown whose id is stored on the model; when it
 * completes, UntimedOrdersManager supplies a refreshed model and the crate is initialised again.
 * Hide clears the model, so the inventory handler ignores a hidden car.
 */
using System;
using System.Collections.Generic;
using Core;
using Core.AssetManager;
using Talrora.DataModel;
using Talrora.Managers;
using UnityEngine;

namespace Talrora.GameStates.World.Buildings
{
    public class WorldTrainCar : MonoBehaviour
    {
        [SerializeField]
        private SkinnedMeshRenderer requestCarMeshRenderer;
        private BoxCollider boxCollider;
        /// <summary>
        /// Fixed collider centre and size, applied in Awake.
        /// </summary>
        private Vector3 boxColliderCenter = new Vector3(0f, 0.33f, -1.11f);
        private Vector3 boxColliderSize = new Vector3(1.6f, 1.94f, 1.73f);
        private WorldTrainCrate crate;

        private const string HIGHLIGHT_NAME = "Highlight";
        private const string SHADOW_NAME = "Shadow";
        private const string MATERIAL_TINT_KEY = "_tint";
        private Transform highlight;
        private WorldTrain parentTrain;
        private SpriteRenderer shadow;
        private TrainModel.TrainCarModel trainCarModel;

        private bool shouldUpdateView;

        /// <summary>
        /// Set from outside this class. Dispose empties the list but keeps the same instance.
        /// </summary>
        private List<IDeltaContext> rewardContextsToApply;

        public Action<WorldTrainCar> TrashedOrderCooldownCompleteEvent;

        #region Properties

        public WorldTrain ParentTrain => parentTrain;
        public TrainModel.TrainCarModel TrainCarModel 
        { 
            get => trainCarModel;
            set => trainCarModel = value; 
        }

        public BoxCollider BoxCollider => boxCollider;
        public WorldTrainCrate Crate => crate;
        public List<IDeltaContext> RewardContextsToApply
        {
            get => rewardContextsToApply;
            set => rewardContextsToApply = value;
        }

        #endregion

        public void Awake()
        {
            highlight = TransformUtils.FindTransformWithName(transform, HIGHLIGHT_NAME, true);
            // The result of the shadow lookup is used directly, so the car needs a child named
            // Shadow that has a SpriteRenderer.
            shadow = TransformUtils.FindTransformWithName(transform, SHADOW_NAME, true).GetComponent<SpriteRenderer>();
            crate = AssetManager.Instance.Instantiate<GameObject>(WorldTrainCrate.ASSET_ID).GetComponent<WorldTrainCrate>();
            crate.transform.SetParent(transform, false);
            boxCollider = gameObject.AddMissingComponent<BoxCollider>();
            boxCollider.center = boxColliderCenter;
            boxCollider.size = boxColliderSize;
        }

        /// <summary>
        /// A null model or an inactive car object hides the car instead of binding it.
        /// FastForwardTrashedOrderCooldown runs before the crate is shown, so a cooldown that ran
        /// out has already replaced the model by then.
        /// </summary>
        public void Init(WorldTrain parentTrain, TrainModel.TrainCarModel trainCarModel)
        {
            if (trainCarModel == null || !gameObject.activeSelf)
            {
                Hide();
                return;
            }

            this.parentTrain = parentTrain;
            this.trainCarModel = trainCarModel;

            boxCollider.enabled = true;
            FastForwardTrashedOrderCooldown();

            crate.gameObject.SetActive(true);
            crate.Init(this);
            InventoryManager.OnInventoryModified += OnInventoryChanged;

            UpdateView();
        }

        /// <summary>
        /// Unsubscribing here is what lets UpdateTrainCars call Init again without adding a second
        /// inventory handler.
        /// </summary>
        public void Dispose()
        {
            InventoryManager.OnInventoryModified -= OnInventoryChanged;
            if (rewardContextsToApply != null)
            {
                rewardContextsToApply.Clear();
            }
        }

        public void UpdateView()
        {
            requestCarMeshRenderer.enabled = true;
            shadow.enabled = true;
        }

        public void Hide()
        {
            requestCarMeshRenderer.enabled = false;
            shadow.enabled = false;
            crate.gameObject.SetActive(false);
            boxCollider.enabled = false;
            trainCarModel = null;
        }

        /// <summary>
        /// The cooldown length comes from the global setting train-refresh-time, which TimeUtils
        /// parses into seconds. The crate is initialised again so it sees the new timer id and
        /// shows its Cooldown state.
        /// </summary>
        public void TrashOrder()
        {
            trainCarModel.CooldownTimerId = CreateTimer(GlobalsManager.Get<string>("train-refresh-time"), OnTrashedOrderCooldownComplete);
            crate.Init(this);
        }

        /// <summary>
        /// Replaces the model with the refreshed one from UntimedOrdersManager, rebuilds the crate
        /// and raises the completion event. The timer id argument is not read.
        /// </summary>
        private void OnTrashedOrderCooldownComplete(String timerId)
        {
            trainCarModel = UntimedOrdersManager.RefreshTrainCarModel(trainCarModel);
            crate.Init(this);
            TrashedOrderCooldownCompleteEvent?.Invoke(this);
        }

        /// <summary>
        /// Takes the same refresh path as an expired cooldown, with no timer involved.
        /// </summary>
        public void RefreshOrder()
        {
            OnTrashedOrderCooldownComplete(null);
        }

        /// <summary>
        /// Does nothing if there is no timer id or the timer no longer exists. A timer with no
        /// seconds left completes at once; otherwise the existing timer is started again with its
        /// callback bound to this car.
        /// </summary>
        private void FastForwardTrashedOrderCooldown()
        {
            if (string.IsNullOrEmpty(trainCarModel.CooldownTimerId))
            {
                return;
            }

            WorldTimerManager.WorldTimer worldTimer = WorldTimerManager.GetTimer(trainCarModel.CooldownTimerId);
            if (worldTimer == null)
            {
                return;
            }

            if (worldTimer.SecondsRemaining <= 0)
            {
                OnTrashedOrderCooldownComplete(null);
            }
            else
            {
                WorldTimerManager.StartTimer(worldTimer.Id, false, OnTrashedOrderCooldownComplete);
            }
        }

        public void Selected()
        {
            highlight.gameObject.SetActive(true);
        }

        public void Deselected()
        {
            highlight.gameObject.SetActive(false);
        }

        /// <summary>
        /// The model's previous timer is destroyed first, so each car keeps at most one cooldown
        /// timer.
        /// </summary>
        private string CreateTimer(string durationStr, Action<string> completeCallback)
        {
            WorldTimerManager.DestroyTimer(trainCarModel.CooldownTimerId);
            long seconds = TimeUtils.FormattedTimeToSeconds(durationStr);
            WorldTimerManager.WorldTimer newTimer = WorldTimerManager.CreateTimer(seconds, completeCallback);
            return newTimer.Id;
        }

        /// <summary>
        /// Renderer.materials returns this renderer's own material instances, so the tint applies
        /// to this car only.
        /// </summary>
        public void SetRequestCarColor(Color color)
        {
            foreach(Material material in requestCarMeshRenderer.materials)
            {
                material.SetColor(MATERIAL_TINT_KEY, color);
            }
        }

        private void OnInventoryChanged(ItemDef.ItemType itemType, string itemId, long itemQuantity, ItemDeltaContext context)
        {
            if (trainCarModel == null)
            {
                return;
            }

            // The crate refreshes only when the changed item is this car's required good, the
            // train is in its request state and the car is not yet filled.
            if (trainCarModel.RequiredGoodId == itemId && parentTrain.TrainModel.TrainState == TrainModel.TrainStates.REQUEST && !trainCarModel.Filled)
            {
                crate.UpdateOrderRequirement(trainCarModel);
            }
        }
    }
}
