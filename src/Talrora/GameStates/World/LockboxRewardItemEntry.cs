/*
 * Drives one reward entry for the lockbox screen. Init sets its visual state, icon and localized
 * quantity text, gives a tooltip only to static entries, and tints its trail, apex and neutral
 * spawn particles with one color while keeping each system's alpha. StartSpawnSequence stores a
 * completion callback, plays the given clip on the entry's Animation and turns on the trail
 * particles. OnSpawnAnimationReachApex swaps the trail for apex particles, and
 * OnSpawnAnimationComplete hands the entry back through the stored callback. Dispose clears the
 * icon asset id and releases the proxy subscription and the tooltip.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Core;
using Talrora.Managers;
using Talrora.Utils;
using Talrora.UI;
using Talrora.UI.State;
using Talrora.UI.Tooltips;
using Talrora.DataModel;

namespace Talrora.GameStates.World
{
    public class LockboxRewardItemEntry : MonoBehaviour
    {
        [Header("UI Variables")]
        [Tooltip("The icon display for the reward item.")]
        [SerializeField]
        UIAsyncTexture iconTexture;
        [Tooltip("The text field displaying how many of the item the player was awarded.")]
        [SerializeField]
        TextMeshPro quantityLabel;
        [SerializeField]
        [Tooltip("The tooltip for the reward item.")]
        TooltipReceiver tooltipReceiver;
        [Tooltip("The state controller for the reward item.")]
        [SerializeField]
        UIStateController uiStateController;
        [Header("Animations")]
        [SerializeField]
        Animation spawnAnimation;
        [SerializeField]
        Utils.AnimatorProxy animatorProxy;
        [Tooltip("The particle to play when reaches apex.")]
        [SerializeField]
        ParticleSystem apexParticles;
        [SerializeField]
        [Tooltip("Trail particles.")]
        ParticleSystem trailParticles;
        [Tooltip("Neutral spawn particles.")]
        [SerializeField]
        ParticleSystem neutralSpawnParticles;

        /// <summary>
        /// State names passed to uiStateController; only STATE_STATIC entries get a tooltip.
        /// </summary>
        public const string STATE_STATIC = "Static";
        public const string STATE_SPAWNED = "Spawned";

        private ItemDef itemDef;
        private Transform cachedTransform;

        /// <summary>
        /// Set by StartSpawnSequence and invoked by OnSpawnAnimationComplete; null before any spawn
        /// run.
        /// </summary>
        private Action<LockboxRewardItemEntry> onSpawnAnimComplete;
        /// <summary>
        /// The pending animation whose end callback OnAnimationComplete runs once before clearing
        /// it.
        /// </summary>
        private Core.AnimationUtils.AnimationInfo currentAnimation;
        /// <summary>
        /// Kept for the menu's doober on hide; null for spawned entries.
        /// </summary>
        private IDeltaContext deltaContext;

        public void Init(ItemDef itemDef, int itemAmount, string state, Color particleColor, IDeltaContext deltaContext = null){

            this.itemDef = itemDef;
            cachedTransform = this.transform;
            this.deltaContext = deltaContext;

            uiStateController.ChangeState(state);
            iconTexture.TextureAssetId = itemDef.IconAssetId;
            // The localized "quantity-required" string gets {QUANTITY} replaced by the amount, so
            // an amount of 5 puts "5" at that spot.
            quantityLabel.text = LocalizationUtils.Get(
                "quantity-required",
                 new Dictionary<string, string>() { { "{QUANTITY}", itemAmount.ToString() } }
            );

            // Spawned entries skip the tooltip, and a missing receiver is allowed.
            if (state == STATE_STATIC && tooltipReceiver != null)
            {
                tooltipReceiver.Init();
                tooltipReceiver.ShowTooltipEvent = this.OnShowTooltip;
            }

            animatorProxy.AnimationComplete += this.OnAnimationComplete;

            // GetComponentsInChildren includes each root system, so the three roots and all their
            // children are tinted.
            List<ParticleSystem> particles = trailParticles.GetComponentsInChildren<ParticleSystem>().ToNewList<ParticleSystem>();
            particles.AddRange(apexParticles.GetComponentsInChildren<ParticleSystem>().ToNewList<ParticleSystem>());
            particles.AddRange(neutralSpawnParticles.GetComponentsInChildren<ParticleSystem>().ToNewList<ParticleSystem>());

            foreach (ParticleSystem particle in particles)
            {
                Color itemColor = particleColor;
                itemColor.a = particle.startColor.a;
                particle.startColor = itemColor;
            }
        }

        /// <summary>
        /// Undoes Init's proxy subscription and tooltip setup and sets the icon asset id to null.
        /// The receiver is nulled so a second Dispose skips it.
        /// </summary>
        public void Dispose()
        {
            iconTexture.TextureAssetId = null;
            currentAnimation = null;
            animatorProxy.AnimationComplete -= this.OnAnimationComplete;

            if (tooltipReceiver != null){
                tooltipReceiver.Dispose();
                tooltipReceiver = null;
            }
        }

        /// <summary>
        /// No tooltip appears when LootManager has no data for this item; otherwise a
        /// header-and-body tooltip shows above the entry.
        /// </summary>
        private void OnShowTooltip(GameObject tooltipTarget)
        {
            PropertyContainer tooltipData = LootManager.GetTooltipDataForLoot(itemDef.Id);
            if (tooltipData == null) {
                return;
            }

            TooltipManager.ShowTooltip(
                TooltipManager.TooltipType.HEADER_BODY,
                TooltipManager.TooltipShowSide.TOP,
                this.transform,
                tooltipData
            );
        }

        public Transform CachedTransform { get { return cachedTransform; } }
        public ItemDef ItemDef { get { return itemDef; } }
        public IDeltaContext DeltaContext { get { return deltaContext; } }

        /// <summary>
        /// The callback runs only when OnSpawnAnimationComplete is called, not when the clip ends
        /// through the proxy.
        /// </summary>
        public void StartSpawnSequence(AnimationClip animationClip, Action<LockboxRewardItemEntry> onSpawnAnimComplete)
        {
            this.onSpawnAnimComplete = onSpawnAnimComplete;

            PlaySpawnActiveAnimation(animationClip);

            trailParticles.gameObject.SetActive(true);
        }

        /// <summary>
        /// Play the specified Animation on the local UI object
        /// </summary>
        private void PlayAnimation(AnimationClip animationClip, Action<string> animationEndCallback) {
            // Every clip is registered under the single name spawnAnim and played by that name.
            spawnAnimation.AddClip(animationClip, "spawnAnim");

            this.currentAnimation = new Core.AnimationUtils.AnimationInfo("spawnAnim", animationEndCallback);
            spawnAnimation.Play("spawnAnim");
        }

        /// <summary>
        /// Runs the pending end callback once and clears it, so repeated proxy completions do
        /// nothing. Spawn clips pass no callback, so for them this only clears the pending
        /// animation.
        /// </summary>
        private void OnAnimationComplete(string animationName)
        {
            if (currentAnimation != null)
            {
                if (currentAnimation.AnimationEndCallback != null) {
                    currentAnimation.AnimationEndCallback(currentAnimation.AnimationName);
                }
                currentAnimation = null;
            }
        }

        private void PlaySpawnActiveAnimation(AnimationClip animationClip)
        {
            PlayAnimation(animationClip, null);
        }

        public void OnSpawnAnimationComplete()
        {
            if (onSpawnAnimComplete != null){
                onSpawnAnimComplete(this);
            }
        }

        /// <summary>
        /// Swaps the effects at the top of the arc: apex particles turn on, and the trail particles
        /// and their children stop.
        /// </summary>
        public void OnSpawnAnimationReachApex()
        {
            apexParticles.gameObject.SetActive(true);
            trailParticles.Stop(true);
        }

    }
} // end of namespace Talrora.GameStates.World
