/*
 * Runs the lockbox opening screen. Init rolls loot from the lockbox's loot table, passes each
 * rolled item to InventoryManager.AddLockboxInventoryItem, builds a static reward listing, and
 * renders a 3D lockbox through its own camera into a render texture shown in the UI. Once the menu
 * is shown, the lockbox plays its "enter" animation. Its completion starts a timed chain that
 * activates one spawned reward entry after another from spawnOrigin, each with a randomly chosen
 * clip, a tinted glow burst and a paired lockbox animation. When the number of entries reporting
 * back reaches the number spawned, the reveal-rewards animation plays once. Hide sends a doober
 * per static entry, and Dispose cancels pending delayed calls, destroys all entries, releases the
 * render texture and unhooks the animation events.
 */
using gs;
using Talrora.DataModel;
using Talrora.Events;
using Talrora.Managers;
using Talrora.UI;
using Talrora.UI.Tooltips;
using Talrora.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Core;
using Talrora.UI.State;

namespace Talrora.GameStates.World
{
    public class LockboxRevealMenu : BaseMenu
    {
        public static readonly string ASSET_ID = "LockboxRevealUI";
        static gs.log.Logger logger = LoggerFactory.GetLogger<LockboxRevealMenu>();

        /// <summary>
        /// Clip names played on mainAnimation: the first as the lockbox enters, the second once
        /// every spawned entry has finished. AnimatorProxy_AnimationComplete compares against the
        /// second.
        /// </summary>
        private const string LOCKBOX_ENTER_ANIM = "UI_Lockbox_Enter";
        private const string REVEAL_REWARDS_ANIM = "UI_Lockbox_Reveal_Rewards";
        
        /// <summary>
        /// Event id raised by the lockbox's AnimatorProxy that switches on chestOpeningGlow.
        /// </summary>
        private const string ANIM_EVENT_LOCKBOX_OPEN = "lockboxOpen";

        [Header("UI Variables")]
        [SerializeField]
        [Tooltip("The scroll view containing the lockbox reward items.")]
        UIScrollView rewardItemUIScrollView;
        [SerializeField]
        [Tooltip("The ui layout containing the lockbox reward items.")]
        UILayout rewardItemUILayout;
        [SerializeField]
        [Tooltip("The template object used to create individual rewards.")]
        LockboxRewardItemEntry rewardItemEntryTemplate;
        [SerializeField]
        [Tooltip("The listing of rewards.")]
        GameObject listingGameObject;
        [Tooltip("The texture that will hold the lockbox texture display.")]
        [SerializeField]
        UITexture lockboxTexture;
        [SerializeField]
        [Tooltip("The position where reward items will spawn from.")]
        Transform spawnOrigin;
        [Header("Item Spawner")]    // fields for spawn animation control
        [SerializeField]
        float minSpawnDelaySeconds = 0.15f;
        /// <summary>
        /// Together with minSpawnDelaySeconds above, these bound the random gap between spawns in
        /// SpawnNextItem. The gap is used only if both are above zero; otherwise all entries spawn
        /// in one call chain. With both at 0.15 the gap is always 0.15 seconds.
        /// </summary>
        [SerializeField]
        float maxSpawnDelaySeconds = 0.15f;
        [SerializeField]
        float minSpawnInitialDelaySeconds = 0.15f;
        /// <summary>
        /// Bounds for the random wait in StartSpawnSequence before the first entry spawns; a result
        /// of zero or less spawns the list immediately.
        /// </summary>
        [SerializeField]
        float maxSpawnIntialDelaySeconds = 0.15f;
        [SerializeField]
        List<AnimationClip> spawnAnimations;
        [Header("Animation")]
        [SerializeField]
        Animation mainAnimation;
        [SerializeField]
        Utils.AnimatorProxy animatorProxy;
        /// <summary>
        /// Activated by the lockboxOpen animation event, and stopped along with its children when
        /// the reveal animation starts.
        /// </summary>
        [SerializeField]
        ParticleSystem chestOpeningGlow;
        /// <summary>
        /// Replayed on each spawn after its systems are tinted to the spawned item's color.
        /// </summary>
        [SerializeField]
        ParticleSystem chestSpawnGlow;
        /// <summary>
        /// Colors picked by GetColorFromLockboxRewardItemDef from item type and id. The picked
        /// color tints both an entry's own particles and chestSpawnGlow, keeping each particle's
        /// existing alpha.
        /// </summary>
        [Tooltip("Particle Color for SC.")]
        [SerializeField]
        Color particleColor_SC;
        [SerializeField]
        [Tooltip("Particle Color for HC.")]
        Color particleColor_HC;
        [SerializeField]
        [Tooltip("Particle Color for XP.")]
        Color particleColor_XP;
        [SerializeField]
        [Tooltip("Particle Color for Fishing.")]
        Color particleColor_Fishing;
        [Tooltip("Particle Color for All Other.")]
        [SerializeField]
        Color particleColor_Other;

        /// <summary>
        /// Index of the next entry in spawnedRewardItemEntries that SpawnNextItem will activate;
        /// reset to 0 by SpawnItemList.
        /// </summary>
        private int spawnItemIndex;
        /// <summary>
        /// Latches after the first completion so the reveal animation plays once per spawn run.
        /// </summary>
        private bool spawnComplete;
        /// <summary>
        /// Count of entries whose spawn animation reported completion; compared against
        /// spawnedRewardItemEntries.Count.
        /// </summary>
        private int completedSpawnedItems;
        private string lockboxId;
        private LockboxDef lockboxDef;
        /// <summary>
        /// Rolled loot. Iterating it drives the static listing in Init, and its
        /// IndividualLootEntries drive the spawned entries.
        /// </summary>
        private LootContainerModel lootContainerModel;
        /// <summary>
        /// Entries in the scrollable listing, created once in Init. Each carries the delta context
        /// returned when its item was added, which Hide passes to the doobers.
        /// </summary>
        private List<LockboxRewardItemEntry> staticRewardItemEntries = new List<LockboxRewardItemEntry>();
        /// <summary>
        /// Entries animated out of spawnOrigin. They are rebuilt by every SpawnItemList call and
        /// hidden again as each one finishes.
        /// </summary>
        private List<LockboxRewardItemEntry> spawnedRewardItemEntries = new List<LockboxRewardItemEntry>();

        /// <summary>
        /// Target for the lockbox camera, displayed through lockboxTexture; released in Dispose.
        /// </summary>
        private RenderTexture renderTexture;
        private Lockbox lockbox;
        private LockboxWidget lockboxWidget;
        /// <summary>
        /// Pairs each UI spawn clip with the lockbox animation id at the same index, so the chest
        /// animates alongside the entry.
        /// </summary>
        private Dictionary<AnimationClip, string> uiSpawnAnimationToLockboxSpawnAnimationDict = new Dictionary<AnimationClip, string>();

        private ParticleSystem[] chestSpawnGlowParticles;

        /// <summary>
        /// Spawn clips other than lastUsedSpawnAnimation. Null until the first spawn; after that,
        /// each pick avoids repeating the previous clip.
        /// </summary>
        private List<AnimationClip> unusedSpawnAnimations;
        private AnimationClip lastUsedSpawnAnimation;

        public void Init(string lockboxId, Action onClosedCallback, string trackingCategory, string trackingAction, string trackingSrc)
        {
            // Must run before the menu is shown, since OnMenuShown plays the lockbox built here.
            // Loot is rolled once, and each item is passed to the inventory here, before any
            // animation plays.
            base.Init(onClosedCallback);

            this.lockboxId = lockboxId;

            lockboxDef = LockboxManager.GetLockboxDef(lockboxId);

            lootContainerModel = LootManager.GetLoot(lockboxDef.LootTableId, 1);

            foreach (LootModel lootModel in lootContainerModel)
            {
                // The item is added even when the ItemDef lookup below fails; only its listing
                // entry is skipped.
                IDeltaContext deltaContext = InventoryManager.AddLockboxInventoryItem(lootModel.ItemId, lootModel.Count, trackingCategory, trackingAction, trackingSrc);

                ItemDef itemDef = ItemManager.GetItemDef(lootModel.ItemId);

                if (itemDef == null){
                    logger.Error("Could not find ItemDef for item with id '{0}'!", lootModel.ItemId);
                    continue;
                }

                // Static entries keep the returned delta context so Hide can pass it to the doober
                // for this item.
                LockboxRewardItemEntry rewardItemEntry = CreateRewardItemEntry(itemDef, lootModel.Count, LockboxRewardItemEntry.STATE_STATIC, deltaContext);
                // Parent without keeping world position, then zero the local transform so the
                // layout alone places the entry.
                rewardItemEntry.transform.SetParent(rewardItemUILayout.transform, false);
                rewardItemEntry.transform.localPosition = Vector3.zero;
                rewardItemEntry.transform.localRotation = Quaternion.identity;
                staticRewardItemEntries.Add(rewardItemEntry);
            }

            // disable reward item template;
            if (rewardItemEntryTemplate != null){
                // The template is hidden only after the static clones exist. Later clones made by
                // SpawnItemList start inactive, and CreateRewardItemEntry activates them.
                rewardItemEntryTemplate.gameObject.SetActive(false);
            }

            // Runs after every static entry is parented, so the layout and bounds check see the
            // full listing.
            InitScrollerView();
            
            // spawn the widget
            renderTexture = new RenderTexture(lockboxTexture.width, lockboxTexture.height, 24);
            // The texture matches lockboxTexture's size and has a 24-bit depth buffer. The lockbox
            // camera draws into it and lockboxTexture displays it, kept disabled until the enter
            // animation starts.
            renderTexture.Create();

            lockbox = LockboxManager.CreateLockbox(lockboxDef);
            lockbox.Camera.targetTexture = renderTexture;
            lockbox.Camera.gameObject.SetActive(true);

            lockboxTexture.mainTexture = renderTexture;
            lockboxTexture.enabled = false;

            // handle animation event
            lockbox.AnimatorProxy.GenericAnimationEvent += AnimatorProxy_GenericAnimationEvent;
            // Both handlers are removed again in Dispose.
            animatorProxy.AnimationComplete += AnimatorProxy_AnimationComplete;

            // GetComponentsInChildren includes chestSpawnGlow's own system as well as its
            // children, so SpawnItem tints all of them.
            chestSpawnGlowParticles = chestSpawnGlow.GetComponentsInChildren<ParticleSystem>();

            // init spawned particle color dict
            for (int i = 0; i < Math.Min(spawnAnimations.Count, Lockbox.ANIMATION_IDS_SPAWN_ITEM.Length); i++)
            {
                // Only indices present in both lists are paired: with 4 clips and 3 lockbox ids,
                // the fourth clip gets no lockbox animation. Dictionary.Add throws on a repeated
                // key, so the paired clips must be distinct.
                uiSpawnAnimationToLockboxSpawnAnimationDict.Add(spawnAnimations[i], Lockbox.ANIMATION_IDS_SPAWN_ITEM[i]);
            }
        }

        /// <summary>
        /// Stops any pending spawn chain first, so no delayed SpawnItemList or SpawnNextItem runs
        /// against destroyed entries.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            DelayedCallController.CancelCall(SpawnItemList);
            DelayedCallController.CancelCall(SpawnNextItem);

            ClearRewardItemEntries();


            if (renderTexture != null){
                renderTexture.Release();
                renderTexture = null;
            }

            // Unhook before disposing so the destroyed lockbox no longer calls into this menu.
            if (lockbox != null){
                lockbox.AnimatorProxy.GenericAnimationEvent -= AnimatorProxy_GenericAnimationEvent;
                lockbox.Dispose();
                GameObject.Destroy(lockbox.gameObject);
            }

            animatorProxy.AnimationComplete -= AnimatorProxy_AnimationComplete;
        }

        /// <summary>
        /// Starts the sequence: lockbox enter animation, then spawning, then reveal.
        /// </summary>
        public override void OnMenuShown()
        {
            base.OnMenuShown();

            PlayLockboxOpenAnimation();
        }

        /// <summary>
        /// Each static entry launches a doober from its current world position toward the
        /// destination LootManager gives for its item, carrying the entry's delta context. The
        /// lockbox then plays "exit" before the base hide runs.
        /// </summary>
        public override void Hide(bool immediate = false)
        {
            foreach (LockboxRewardItemEntry rewardItemEntry in staticRewardItemEntries)
            {
                DooberManager.Instance.AddGoodsDoober(
                   rewardItemEntry.ItemDef.Id,
                   rewardItemEntry.DeltaContext,
                   new Dictionary<string, object>() { { "itemid", rewardItemEntry.ItemDef.Id } },                   
                   rewardItemEntry.ItemDef.IconAssetId,
                   rewardItemEntry.CachedTransform.position,
                   LootManager.GetLootDooberDestination(rewardItemEntry.ItemDef.Id)
                );
            }

            lockbox.PlayAnimation("exit", null);

            // hide the widget, and dispose
            base.Hide(immediate);
        }

        /// <summary>
        /// Lays out the entries and centers them when they fit the scroll view; when they overflow,
        /// the content is pinned to the top-left instead.
        /// </summary>
        void InitScrollerView(){
            rewardItemUILayout.Reposition();
            rewardItemUIScrollView.ResetPosition();
            bool contentExceedsScrollBounds = Core.NGUIUtilities.ScrollerContentsExceedBounds(rewardItemUIScrollView);

            if (contentExceedsScrollBounds == true){
                rewardItemUIScrollView.contentPivot = UIWidget.Pivot.TopLeft;
            }
            else {
                rewardItemUIScrollView.contentPivot = UIWidget.Pivot.Center;
            }
            // Reset again so the new pivot applies to the content position.
            rewardItemUIScrollView.ResetPosition();
            listingGameObject.SetActive(false);
        }

      
        // Create a new row item entry that fills with data so we can use it in the scrollview.
        LockboxRewardItemEntry CreateRewardItemEntry(ItemDef itemDef, int itemAmount, string state, IDeltaContext deltaContext = null){
            // Clones the template and activates the clone, which matters for clones made after
            // Init has deactivated the template. Spawned entries pass no delta context.
            GameObject rewardItemEntryGameObject = Instantiate(rewardItemEntryTemplate.gameObject) as GameObject;
            LockboxRewardItemEntry rewardItemEntry = rewardItemEntryGameObject.GetComponent<LockboxRewardItemEntry>();
            rewardItemEntry.Init(itemDef, itemAmount, state, GetColorFromLockboxRewardItemDef(itemDef), deltaContext);
            rewardItemEntry.gameObject.SetActive(true);
            return rewardItemEntry;
        }

        /// <summary>
        /// Defaults to the Other color. Currency picks SC only for id "soft" and HC only for
        /// "premium", and any other currency keeps Other. Both fishing types share the Fishing
        /// color.
        /// </summary>
        private Color GetColorFromLockboxRewardItemDef(ItemDef itemDef){
            Color color = particleColor_Other;
            switch (itemDef.Type){
                case ItemDef.ItemType.XP:
                    color = particleColor_XP;
                    break;
                case ItemDef.ItemType.Currency:
                    if (itemDef.Id == "soft"){
                        color = particleColor_SC;
                    }
                    else if (itemDef.Id == "premium"){
                        color = particleColor_HC;
                    }
                    break;
                case ItemDef.ItemType.FishingTool:
                    color = particleColor_Fishing;
                    break;
                case ItemDef.ItemType.FishItem:
                    color = particleColor_Fishing;
                    break;
                default: break;
            }

            return color;
        }

        /// <summary>
        /// Each entry is disposed before its GameObject is destroyed, so its proxy subscription and
        /// tooltip are released first.
        /// </summary>
        void ClearRewardItemEntries(){
            ClearStaticRewardItemEntries();
            ClearSpawnedRewardItemEntries();
        }

        void ClearStaticRewardItemEntries(){
            foreach (LockboxRewardItemEntry rewardItemEntry in staticRewardItemEntries){
                rewardItemEntry.Dispose();
                GameObject.Destroy(rewardItemEntry.gameObject);
            }
            staticRewardItemEntries.Clear();
        }

        void ClearSpawnedRewardItemEntries(){
            foreach (LockboxRewardItemEntry rewardItemEntry in spawnedRewardItemEntries){
                rewardItemEntry.Dispose();
                GameObject.Destroy(rewardItemEntry.gameObject);
            }
            spawnedRewardItemEntries.Clear();
        }

        /// <summary>
        /// Reached once per spawn run from SpawnItemsComplete. The lockbox's spawningComplete
        /// animation is optional and plays only if it exists.
        /// </summary>
        void PlayRevealRewardsAnimation()
        {
            chestOpeningGlow.Stop(true);

            mainAnimation.Play(REVEAL_REWARDS_ANIM);

            if (lockbox.HasAnimation("spawningComplete")) {
                lockbox.PlayAnimation("spawningComplete", null);
            }
        }

        /// <summary>
        /// With no lockbox, the enter step is skipped and spawning starts immediately. Otherwise
        /// the lockbox texture is shown as its enter animation begins, and that animation's
        /// completion callback starts spawning.
        /// </summary>
        void PlayLockboxOpenAnimation()
        {
            if (lockbox == null) {
                OnLockboxOpenAnimationComplete("enter");
                return;
            }

            lockbox.PlayAnimation("enter", OnLockboxOpenAnimationComplete);
            lockboxTexture.enabled = true;

            mainAnimation.Play(LOCKBOX_ENTER_ANIM);
        }

        private void OnLockboxOpenAnimationComplete(string animationName) {
            
            StartSpawnSequence();
        } 

        /// <summary>
        /// Only the lockboxOpen event is handled; other event ids are ignored.
        /// </summary>
        private void AnimatorProxy_GenericAnimationEvent(string eventId){
            if (eventId == LockboxRevealMenu.ANIM_EVENT_LOCKBOX_OPEN){
                chestOpeningGlow.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Clears the menu proxy's events once the reveal animation has finished.
        /// </summary>
        private void AnimatorProxy_AnimationComplete(string animation){
            if (animation == REVEAL_REWARDS_ANIM){
                animatorProxy.ClearAllEvents();
            }
        }
        
        /// <summary>
        /// Cancelling first makes a restart replace any pending chain instead of running two.
        /// Random.Range on floats includes both ends, so equal bounds of 0.15 always give 0.15
        /// seconds.
        /// </summary>
        void StartSpawnSequence()
        {
            DelayedCallController.CancelCall(SpawnItemList);
            DelayedCallController.CancelCall(SpawnNextItem);

            float initialSpawnDelay = UnityEngine.Random.Range(minSpawnInitialDelaySeconds, maxSpawnIntialDelaySeconds);
            if(initialSpawnDelay > 0)
            {
                DelayedCallController.DelayCall(initialSpawnDelay, SpawnItemList);
            }
            else
            {
                SpawnItemList();
            }
        }

        /// <summary>
        /// Rebuilds the spawned entries each run: it resets the counters, destroys earlier entries,
        /// then starts the chain. If no entry is built, SpawnNextItem returns at once, no entry
        /// reports completion, and the reveal animation is not reached through this path.
        /// </summary>
        private void SpawnItemList()
        {
            completedSpawnedItems = 0;
            spawnItemIndex = 0;
            spawnComplete = false;

            ClearSpawnedRewardItemEntries();
            // copy data into spawnedRewardItemEntries
            foreach (LootContainerModel.LootEntry lootEntry in lootContainerModel.IndividualLootEntries)
            {
                ItemDef itemDef = ItemManager.GetItemDef(lootEntry.ItemId);

                if (itemDef == null){
                    logger.Error("Could not find ItemDef for item with id '{0}'!", lootEntry.ItemId);
                    continue;
                }

                // Spawned entries start hidden at spawnOrigin; SpawnItem activates each in turn.
                LockboxRewardItemEntry rewardItemEntry = CreateRewardItemEntry(itemDef, lootEntry.Count, LockboxRewardItemEntry.STATE_SPAWNED);
                rewardItemEntry.transform.SetParent(spawnOrigin, false);
                rewardItemEntry.transform.localPosition = Vector3.zero;
                rewardItemEntry.transform.localRotation = Quaternion.identity;
                rewardItemEntry.gameObject.SetActive(false);
                spawnedRewardItemEntries.Add(rewardItemEntry);
            }

            SpawnNextItem();
        }

        /// <summary>
        /// Activates one entry and schedules the next; the index check ends the chain after the
        /// last entry.
        /// </summary>
        private void SpawnNextItem()
        {
            if (spawnItemIndex < 0 || spawnItemIndex >= spawnedRewardItemEntries.Count) {
                return;
            }

            LockboxRewardItemEntry rewardItemEntry = spawnedRewardItemEntries[spawnItemIndex];
            spawnItemIndex++;

            // check to see if there is a delay between spawning items
            if (spawnItemIndex > 0 && minSpawnDelaySeconds > 0 && maxSpawnDelaySeconds > 0){
                SpawnItem(rewardItemEntry);
                float spawnDelay = UnityEngine.Random.Range(minSpawnDelaySeconds, maxSpawnDelaySeconds);
                DelayedCallController.DelayCall(spawnDelay, SpawnNextItem);
            }
            else{
                SpawnItem(rewardItemEntry);
                SpawnNextItem();
            }
        }

        /// <summary>
        /// Picks a spawn clip, starts the entry's animation, and records the clip so the next pick
        /// avoids it. It then tints and fires the chest spawn glow and plays the paired lockbox
        /// animation if the lockbox has it. With no clips, the entry counts as complete at once.
        /// </summary>
        private void SpawnItem(LockboxRewardItemEntry entry)
        {
            entry.gameObject.SetActive(true);

            if (spawnAnimations.Count == 0 || spawnAnimations == null) {
                OnSpawnItemComplete(entry);
                return;
            }

            AnimationClip spawnAnimationClip;
            if (spawnAnimations.Count == 1) {
                spawnAnimationClip = spawnAnimations[0];
            }
            else if (unusedSpawnAnimations == null) {
                // The first pick with several clips draws from the full list. Random.Range with
                // ints excludes the upper bound, so indices run from 0 to Count-1.
                spawnAnimationClip = spawnAnimations[UnityEngine.Random.Range(0, spawnAnimations.Count)];
            }
            else {
                // Later picks draw from the clips other than the previous one: with clips A, B and
                // C and A used last, the pick is B or C.
                spawnAnimationClip = unusedSpawnAnimations[UnityEngine.Random.Range(0, unusedSpawnAnimations.Count)];
            }

            entry.StartSpawnSequence(spawnAnimationClip, OnSpawnItemComplete);

            // set up for next run; choose random clip, without repeating the last used anim
            lastUsedSpawnAnimation = spawnAnimationClip;
            unusedSpawnAnimations = new List<AnimationClip>();
            for (int i = 0; i < spawnAnimations.Count; i++) {
                if (spawnAnimations[i] != lastUsedSpawnAnimation) {
                    unusedSpawnAnimations.Add(spawnAnimations[i]);
                }
            }

            Color color = GetColorFromLockboxRewardItemDef(entry.ItemDef);

            for (int i = 0; i < chestSpawnGlowParticles.Length; i++)
            {
                // Each system keeps its own alpha and takes only RGB from the item color: color
                // (1, 0, 0, 1) on a particle with start alpha 0.5 gives (1, 0, 0, 0.5).
                Color chestSpawnGlowColor = color;
                chestSpawnGlowColor.a = chestSpawnGlowParticles[i].startColor.a;
                chestSpawnGlowParticles[i].startColor = chestSpawnGlowColor;
            }

            chestSpawnGlow.Play(true);
            // Clips beyond the paired range, and lockbox animations the lockbox lacks, play no
            // chest animation.
            if (uiSpawnAnimationToLockboxSpawnAnimationDict.ContainsKey(spawnAnimationClip) &&
                lockbox.HasAnimation(uiSpawnAnimationToLockboxSpawnAnimationDict[spawnAnimationClip])) 
            {
                lockbox.PlayAnimation(uiSpawnAnimationToLockboxSpawnAnimationDict[spawnAnimationClip], null);
            }
        }

        /// <summary>
        /// Passed to each entry as its spawn completion callback. It hides the entry and ends the
        /// run once the number finished reaches the number spawned; with 3 entries, the third
        /// report triggers SpawnItemsComplete.
        /// </summary>
        private void OnSpawnItemComplete(LockboxRewardItemEntry entry)
        {
            entry.gameObject.SetActive(false);

            completedSpawnedItems++;

            if (completedSpawnedItems >= spawnedRewardItemEntries.Count)    // OK, all spawned items are complete
            {
                SpawnItemsComplete();
            }
        }

        /// <summary>
        /// The spawnComplete latch keeps extra reports from replaying the reveal animation.
        /// </summary>
        void SpawnItemsComplete()
        {
            if (spawnComplete == false){
                PlayRevealRewardsAnimation();
            }
            spawnComplete = true;
        }

        public string LockboxId { get { return lockboxId;  } }
        public LockboxDef LockboxDef { get { return lockboxDef; } }
    } // end of LockboxRevealMenu class.======================================

} // end of namespace Talrora.GameStates.World
