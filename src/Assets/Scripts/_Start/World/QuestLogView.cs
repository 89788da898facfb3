using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Talrora.DataModel;
using Talrora.Managers;
using Talrora.GameStates.World.Actions;
using Core.AssetManager;

namespace Talrora.GameStates.World
{
    /// <summary>
    /// UI element that displays/updates progress of the active epic quests along with a window that allows to complete sub quests.
    /// </summary>
    public class QuestLogView : MonoBehaviour
    {
        
        
		/// <summary>
		/// The ASSET_ID.
		/// </summary>
        public static readonly string ASSET_ID = "QuestLogView";
            

        
        /// <summary>
        /// <c> true </c> if disabled; otherwise, <c> false </c>.
        /// </summary>
        private bool disabled = false;
        
        
        /// <summary>
        /// <c> true </c> if is active; otherwise, <c> false </c>.
        /// </summary>
        private bool isActive = true;
        
        
        /// <summary>
        /// The active epic quest model.
        /// </summary>
        private ActiveEpicQuestModel activeEpicQuestModel;
        
        
        /// <summary>
        /// Identifier for the current active epic quest.
        /// </summary>
        private string currentActiveEpicQuestId;
        
        /// <summary>
        /// <c> true </c> if current active epic quest has been started; otherwise, <c> false </c>.
        /// </summary>
        private bool currentActiveEpicQuestStarted = true;

        /// <summary>
        /// The epic quest view.
        /// </summary>
        [SerializeField]
        private QuestLogEpicQuestView epicQuestView;
        
        /// <summary>
        /// The sub quest chains container view.
        /// </summary>
        [SerializeField]
        private QuestLogSubQuestChainContainerView subQuestChainsContainerView;

        /// <summary>
        /// The tween in out time.
        /// </summary>
        [SerializeField]
        private float tweenInOutTime = 0.2f;
        
        
        /// <summary>
        /// The widget.
        /// </summary>
        [SerializeField]
        private UIWidget widget;

        /// <summary>
        /// <c> true </c> if update quest chain views; otherwise, <c> false </c>.
        /// </summary>
        private bool updateQuestChainViews;      
        
        /// <summary>
        /// <c> true </c> if sub quest chains updating; otherwise, <c> false </c>.
        /// </summary>
        private bool subQuestChainsUpdating;
        
        /// <summary>
        /// The disabled colliders.
        /// </summary>
        private Collider[] disabledColliders;

        
        
        
        /// <summary>
        /// The quest details view.
        /// </summary>
        private QuestDetailsView questDetailsView;
        
        /// <summary>
        /// The current quest details action.
        /// </summary>
        private QuestDetailsAction currentQuestDetailsAction;

        /// <summary>
        /// The logger.
        /// </summary>
        private gs.log.Logger logger = gs.LoggerFactory.GetLogger<QuestLogView>();

        /// <summary>
        /// a dictionary of the disabled colliders with their prior state
        /// </summary>
        private Dictionary<Collider, bool> changedColliders = new Dictionary<Collider, bool>();
        
        /// <summary>
        /// Gets the widget.
        /// </summary>
        /// <value>
        /// The widget.
        /// </value>
        public UIWidget Widget
        {
            get
            {
                return widget;
            }
        }
        
        /// <summary>
        /// Gets the quest details view.
        /// </summary>
        /// <value>
        /// The quest details view.
        /// </value>
        public QuestDetailsView QuestDetailsView
        {
            get
            {
                return questDetailsView;
            }
        }

        //===================================================
        // Methods
        //===================================================
        /// <summary>
        /// Initialize this instance.
        /// </summary>
        public void Init()
        {
            // Copies the parent's size first, because the details view below is placed using
            // Widget.width.
            ResetAndUpdateAnchors();
            
            activeEpicQuestModel = TalroraQuestManager.GetActiveEpicQuestModel();
            // This subscription is removed in Dispose; each Init without a Dispose adds another
            // handler.
            activeEpicQuestModel.OnUpdate += OnModelUpdate;

            epicQuestView.Init(this);
            subQuestChainsContainerView.Init(activeEpicQuestModel, this);
            
            // The details view sits under the chain container, at the log's right edge and half
            // the background height down. For example, width 300 and height 400 give (300, -200,
            // 0).
            questDetailsView = AssetManager.Instance.Instantiate<GameObject>(QuestDetailsView.ASSET_ID).GetComponent<QuestDetailsView>();
            questDetailsView.transform.SetParent(subQuestChainsContainerView.transform, false);
            questDetailsView.transform.localPosition = new Vector3(Widget.width, -subQuestChainsContainerView.BackgroundWidget.height * 0.5f);
            questDetailsView.Init();
            
            // With no epic quest, the views are built but nothing is shown. A visible quest
            // creates its chains already shown only once its state is past STATE_CHOOSING.
            if (activeEpicQuestModel.EpicQuestModel != null)
            {
                if (!activeEpicQuestModel.EpicQuestModel.Def.Visible)
                {
                    Hide(true);
                }
                else
                {
                    InitEpicQuest(activeEpicQuestModel.EpicQuestModel.State > EpicQuestModel.STATE_CHOOSING);
                }
            }
        }

        /// <summary>
        /// Releases all resource used by the <see cref="Talrora.GameStates.World.QuestLogView"/> object.
        /// </summary>
        public void Dispose()
        {
            // Each reference is nulled after disposal, so a second Dispose skips everything
            // already released.
            if (epicQuestView != null)
            {
                epicQuestView.Dispose();
                epicQuestView = null;
            }
            
            if (subQuestChainsContainerView != null)
            {
                subQuestChainsContainerView.Dispose();
                subQuestChainsContainerView = null;
            }
            
            if (activeEpicQuestModel != null)
            {
                activeEpicQuestModel.OnUpdate -= OnModelUpdate;
                activeEpicQuestModel.Dispose();
                activeEpicQuestModel = null;
            }

            if (questDetailsView != null)
            {
                questDetailsView.Dispose();
                GameObject.Destroy(questDetailsView.gameObject);
                questDetailsView = null;
            }

            StopAllCoroutines();
        }
        
        
        
        /// <summary>
        /// Inits the epic quest.
        /// </summary>
        /// <param name='show'>
        /// Show.
        /// </param>
        private void InitEpicQuest(bool show = false)
        {
            // The default false builds the chains hidden and marks the quest as not started, so a
            // later TryShow plays the reveal through BeginEpicQuest.
            if (activeEpicQuestModel.EpicQuestModel == null || !activeEpicQuestModel.EpicQuestModel.Def.Visible)
            {
                Hide();
                return;
            }
            
            epicQuestView.UpdateView(activeEpicQuestModel.EpicQuestModel);
            subQuestChainsContainerView.CreateSubquestChainViews(show);
            currentActiveEpicQuestStarted = show;
            epicQuestView.EnableButton(true);
        }
        
        /// <summary>
        /// Begins the epic quest.
        /// </summary>
        /// <param name='updateViewImmediately'>
        /// Update view immediately.
        /// </param>
        private void BeginEpicQuest(bool updateViewImmediately)
        {
            if (activeEpicQuestModel.EpicQuestModel == null || !activeEpicQuestModel.EpicQuestModel.Def.Visible)
            {
                Hide();
                return;   
            }
            
            epicQuestView.UpdateView(activeEpicQuestModel.EpicQuestModel);

            // Only STATE_STARTED reveals chains. Any other state collapses the background to 0
            // without animation.
            if (activeEpicQuestModel.EpicQuestModel.State == EpicQuestModel.STATE_STARTED)
            {
                currentActiveEpicQuestStarted = true;
                // Immediate mode activates the chains and sizes the background at once. Otherwise
                // ShowNewEpicQuestView animates the resize and the reveal.
                if (updateViewImmediately)
                {
                    foreach (QuestLogSubQuestChainView chain in subQuestChainsContainerView.ActiveSubQuestChainViews)
                    {
                        chain.gameObject.SetActive(true);
                    }
                    
                    subQuestChainsContainerView.SizeBackgroundToUILayoutHeight(false);
                }
                else
                {
                    StartCoroutine(ShowNewEpicQuestView());
                }
            }
            else
            {
                subQuestChainsContainerView.ResizeBackground(0, false);
            }
        }

        /// <summary>
        /// Calls ResetAndUpdateAnchors on UIWidget attached to parent to ensure proper draw positioning
        /// </summary>
        public void ResetAndUpdateAnchors()
        {
            // The parent's anchors are reset before its size is read, so the copied width and
            // height are current.
            if(widget == null)
            {
                return;
            }
            
            Transform parent = transform.parent;
            if (parent != null)
            {
                UIWidget parentWidget = parent.GetComponent<UIWidget>();
                if (parentWidget != null)
                {
                    parentWidget.ResetAndUpdateAnchors();
                    widget.width = parentWidget.width;
                    widget.height = parentWidget.height;
                }
            }
        }
        
        /// <summary>
        /// Placed after update so that updates when visiting a 'remote' neighbor are reflected right away.
        /// </summary>
        private void LateUpdate()
        {
            // Runs one chain update per flagged change. While hidden, or while an update coroutine
            // is running, the flag stays set and is checked again on a later frame.
            if (!isActive || !updateQuestChainViews || subQuestChainsUpdating)
            {
                return;
            }
            
            epicQuestView.UpdateView(activeEpicQuestModel.EpicQuestModel);
            StartCoroutine(UpdateSubQuestChainViews(null));
        }
        
        /// <summary>
        /// Raises the show quest details event.
        /// </summary>
        /// <param name='questId'>
        /// Quest identifier.
        /// </param>
        public void OnShowQuestDetails(string questId)
        {
            ShowQuestDetails(questId);
        }
        
        /// <summary>
        /// Shows the quest details.
        /// </summary>
        /// <returns>
        /// The quest details.
        /// </returns>
        /// <param name='questId'>
        /// Quest identifier.
        /// </param>
        /// <param name='completeCallback'>
        /// Complete callback.
        /// </param>
        public QuestDetailsView ShowQuestDetails(string questId, Action<string, bool> completeCallback = null)
        {
            // The cast yields null when the current state is not a WorldState.
            Talrora.GameStates.World.WorldState world = TalroraGameStateController.Instance.CurrentState as Talrora.GameStates.World.WorldState;

            // When the quest is already open, only the caller's callback is added and the running
            // action is left as it is.
            subQuestChainsContainerView.DeselectSubQuests();
            
            // if this quest is already selected
            if (currentQuestDetailsAction != null && currentQuestDetailsAction.QuestId == questId)
            {
                // add callback so we don't try to mark this quest as complete until the quest details view closes
                if (completeCallback != null)
                {
                    currentQuestDetailsAction.ClosingEvent += completeCallback;
                }
                
                return questDetailsView;
            }
            
            subQuestChainsContainerView.SelectQuest(questId);
            
            // create new details action
            currentQuestDetailsAction = new QuestDetailsAction();
            // Added before the caller's callback, so this handler runs first when the event fires.
            currentQuestDetailsAction.ClosingEvent += OnClosingQuestDetailsView;

            // add callback so we don't try to mark this quest as complete until the quest details view closes
            if (completeCallback != null)
            {
                currentQuestDetailsAction.ClosingEvent += completeCallback;
            }

            // start details action
            world.ActionStateMachine.HandleChangeAction(currentQuestDetailsAction, new Core.PropertyContainer("questid", questId));

            return questDetailsView;
        }

        /// <summary>
        /// Raised by details action, handle close action
        /// </summary>
        /// <param name="questId"></param>
        /// <param name="completeClicked"></param>
        private void OnClosingQuestDetailsView(string questId, bool completeClicked)
        {
            // Cleared first, so a later request for the same quest id starts a new action.
            currentQuestDetailsAction = null;
            subQuestChainsContainerView.DeselectSubQuests();

            // assume this function is only ever called on UI button presses related to
            // the quest details view; no need to call it when completing a quest through
            // a 'normal' gameplay scenario, as the same goal checks will be performed in TalroraQuestManager.OnUpdateQuest
            if(completeClicked && TalroraQuestManager.IsQuestAbleToComplete(questId))
            {
                // tell the quest manager not to check run for command chains just yet
                // we will do that after giving out rewards, since some chains might depend
                // on having the proper amount of rewards in the inventory
                TalroraQuestManager.RunCommandChains = false;
                                
                // attempt to mark quest as complete in the quest manager
                if(!TalroraQuestManager.TryMarkQuestAsComplete(questId))
                {
                    // success is always expected, since we have called TalroraQuestManager.IsQuestAbleToComplete before this,
                    // don't forget to run the chains anyway
                    TalroraQuestManager.RunCommandChains = true;
                    logger.Error("Could not complete quest with id '{0}'!", questId);
                    return;
                }
                
                // give out rewards
                SubQuestDef questDef = TalroraQuestManager.GetQuestDef<SubQuestDef>(questId);
                // Rewards are granted in list order. Index i also picks the matching reward item's
                // spawn point; rewards beyond the shown items spawn at Vector3.zero.
                for(int i = 0; i < questDef.RewardDefList.Count; i++)
                {
                    BaseQuestDef.RewardDef rewardDef = questDef.RewardDefList[i];
                    ItemDef itemDef = ItemManager.GetItemDef(rewardDef.Type);
                    if(itemDef == null)
                    {
                        logger.Error("Could not grant reward with id '{0}'!", rewardDef.Id);
                        continue;
                    }
                    
                    IDeltaContext dc = InventoryManager.AddQuestInventoryItem(itemDef.Id, rewardDef.Value, questId);
                    Vector3 rewardSpawnPosition = Vector3.zero;
                    if (i < questDetailsView.QuestRewardsView.QuestRewardItems.Count)
                    {
                        rewardSpawnPosition = questDetailsView.QuestRewardsView.QuestRewardItems[i].DooberSpawnPosition;
                    }
                    LootManager.CreateTweeningLootDoober(dc, itemDef.Id, rewardDef.Value, rewardSpawnPosition);                
                }

                // update views and check for sub quests that can be completed
                epicQuestView.UpdateView(activeEpicQuestModel.EpicQuestModel);
                // RunCommandChains stays false until the queued chain update completes. That
                // update waits for any update already running.
                StartCoroutine(UpdateSubQuestChainViewsWhenIdle(() => {
                    // all views have been updated, allow quest manager to run any commands associated with checking quest goals
                    TalroraQuestManager.RunCommandChains = true;
                }));
            }
        }
        
        /// <summary>
        /// Raises the de select sub quests event.
        /// </summary>
        public void OnDeselectSubQuests()
        {
            if(currentQuestDetailsAction != null)
            {
                // this will cause details action to clean itself up
                currentQuestDetailsAction.Complete();
            }
        }

        /// <summary>
        /// Gets the sub quest view.
        /// </summary>
        /// <returns>
        /// The sub quest view.
        /// </returns>
        /// <param name='questId'>
        /// Quest identifier.
        /// </param>
        public QuestLogSubQuestView GetSubQuestView(string questId)
        {
            return subQuestChainsContainerView.FindSubQuestView(questId);
        }

        /// <summary>
        /// Sets the nose position.
        /// </summary>
        /// <returns>
        /// The nose position.
        /// </returns>
        /// <param name='position'>
        /// Position.
        /// </param>
        public IEnumerator SetNosePosition(Vector3 position)
        {
            // The placement is deferred by one frame. Called without StartCoroutine, the body
            // never runs.
            yield return null;
            questDetailsView.SetNosePosition(position);
        }

        /// <summary>
        /// Raises the epic quests model update event.
        /// Marks the sub quest chain views for an update, or hides the log if there is no visible epic quest.
        /// </summary>
        /// <param name='activeEpicQuestModel'>
        /// The updated active epic quest model.
        /// </param>
        /// <param name='e'>
        /// Event arguments.
        /// </param>
        public void OnModelUpdate(ActiveEpicQuestModel activeEpicQuestModel, ActiveEpicQuestModel.OnUpdateEventArgs e)
        {
            // Updates that swap the active epic quest are ignored here, because TryShow handles
            // swaps. While disabled, every update is dropped.
            if(disabled || e.ActiveEpicQuestChanged)
            {
                return;
            }
            
            if (activeEpicQuestModel.EpicQuestModel == null || !activeEpicQuestModel.EpicQuestModel.Def.Visible)
            {
                Hide();
                return;
            }
            
            // Only sets a flag, so several model updates in one frame lead to a single update in
            // LateUpdate.
            updateQuestChainViews = true;
        }
 
        /// <summary>
        /// Shows the new epic quest view
        /// </summary>
        /// <returns>
        /// The new epic quest view.
        /// </returns>
        private IEnumerator ShowNewEpicQuestView()
        {
            // A. show all the active sub quest chain view so we can get their correct height
            foreach (QuestLogSubQuestChainView subQuestChainView in subQuestChainsContainerView.ActiveSubQuestChainViews)
            {
                // Chains must be active for their heights to count in the layout.
                subQuestChainView.gameObject.SetActive(true);
            }
            
            // B. reposition the quest stacks using the current height of each stack
            // (so the stacks are deeper, but still shifted as if they were active for positioning purposes)
            subQuestChainsContainerView.RepositionLayout();

            // C. hide all quest stacks again so we can play the reveal animation later
            foreach (QuestLogSubQuestChainView subQuestChainView in subQuestChainsContainerView.ActiveSubQuestChainViews)
            {
                subQuestChainView.gameObject.SetActive(false);
            }

            // D. calculate the height the quest log background should be using the height of the quest stacks
            int questLogBackgroundHeight = subQuestChainsContainerView.ScrollContainerWidget.height + subQuestChainsContainerView.BackgroundResizePadding;
            
            // E. resize quest log background 
            yield return new ResizeQuestLogContainerBackground(subQuestChainsContainerView, questLogBackgroundHeight);
            
            // F. begin sub quest chain reveal animations
            yield return new RevealNewSubQuestChains(subQuestChainsContainerView.ActiveSubQuestChainViews);
        }

        
        
        /// <summary>
        /// Updates the sub quest chain views.
        /// </summary>
        /// <returns>
        /// The sub quest chain views.
        /// </returns>
        private IEnumerator UpdateSubQuestChainViews(System.Action completeCallback)
        {
            // Set before the first yield, so neither LateUpdate nor
            // UpdateSubQuestChainViewsWhenIdle starts a second update.
            subQuestChainsUpdating = true;

            List<QuestLogSubQuestChainView> subQuestChainViewsToRemove = null;
            bool chainsRemoved = false;
            
            // In any other state no chain is touched, but the callback still runs and both flags
            // are cleared.
            if (activeEpicQuestModel.EpicQuestModel.State == EpicQuestModel.STATE_STARTED ||
                activeEpicQuestModel.EpicQuestModel.State == EpicQuestModel.STATE_GOALS_COMPLETED ||
                activeEpicQuestModel.EpicQuestModel.State == EpicQuestModel.STATE_REWARDS_GRANTED)
            {
                foreach (QuestLogSubQuestChainView chain in subQuestChainsContainerView.ActiveSubQuestChainViews)
                {
                    // Chains are updated one at a time, each waiting for its own instruction.
                    // Completed chains are hidden here and removed only after the loop.
                    yield return new UpdateSubQuestChainView(chain);
                    if (chain.IsComplete)
                    {
                        if(subQuestChainViewsToRemove == null)
                        {
                            subQuestChainViewsToRemove = new List<QuestLogSubQuestChainView>();
                        }
                        subQuestChainViewsToRemove.Add(chain);
                        chain.gameObject.SetActive(false);
                    }
                }

                subQuestChainsContainerView.TryEnableScrollView();

                // clean up sub quest chain views that are now complete
                if(subQuestChainViewsToRemove != null)
                {
                    foreach (QuestLogSubQuestChainView chain in subQuestChainViewsToRemove)
                    {
                        subQuestChainsContainerView.RemoveSubQuestChainView(chain);
                        chainsRemoved = true;
                    }
                }
                
                // we have no active chains, have hide quest log and play epic quest complete flow
                if (subQuestChainsContainerView.SubQuestChainViews.Count == 0)
                {
                    epicQuestView.EnableButton(false);

                    // shrink back size of log background
                    yield return new ResizeQuestLogContainerBackground(subQuestChainsContainerView, 0);
                    
                    // show quest log complete flow
                    yield return new PlayEpicQuestCompleteAnimation(epicQuestView);
                }
                else if (chainsRemoved)
                {
                    // since chains were removed, we need to adjust the container layout and the QuestLogView background
                    if (subQuestChainsContainerView.SubQuestChainViews.Count == 1 &&
                        !subQuestChainsContainerView.SubQuestChainViews[0].gameObject.activeSelf)
                    {
                        // the only remaining stack is not shown yet, so it was newly added; reveal it with the spawn animation
                        yield return new RevealNewSubQuestChains(subQuestChainsContainerView.SubQuestChainViews);
                    }

                    
                    // reposition the quest stacks using the current height of each stack
                    subQuestChainsContainerView.RepositionLayout();
                    
                    // make sure the background is the correct size for the new amount of quest stacks
                    int bgHeight = subQuestChainsContainerView.ScrollContainerWidget.height + subQuestChainsContainerView.BackgroundResizePadding;
                    yield return new ResizeQuestLogContainerBackground(subQuestChainsContainerView, bgHeight);
                    
                }
            }
            
            // The callback runs before subQuestChainsUpdating clears.
            if(completeCallback != null)
            {
                completeCallback();
            }
            
            updateQuestChainViews = false;
            subQuestChainsUpdating = false;
            yield return null;
        }
        
        /// <summary>
        /// Waits until no sub quest chain update is running, then updates the sub quest chain views.
        /// </summary>
        private IEnumerator UpdateSubQuestChainViewsWhenIdle(System.Action completeCallback)
        {
            // Checks once per frame. Unlike LateUpdate, this path always runs its update once the
            // running one ends.
            while (subQuestChainsUpdating)
            {
                yield return null;
            }

            yield return StartCoroutine(UpdateSubQuestChainViews(completeCallback));
        }

        /// <summary>
        /// Try to Show if enabled and not Active
        /// </summary>
        public void TryShow()
        {
            // if we are disabled or already active, we don't need to do anything at this time
            if (disabled || isActive)
            {
                return;
            }

            // we are hidden, need to check if any new epic quest models have loaded
            activeEpicQuestModel.Update(false);
            bool newEpicQuestReady = activeEpicQuestModel.HasNewEpicQuest;
            if(newEpicQuestReady)
            {
                // we have a new epic quest model, make the active one and tear down view structure
                // complete the initialization for the new epic quest model
                // dispatch model swap event
                activeEpicQuestModel.SwapActiveQuestModel();
                // Builds the new quest's chains hidden; newEpicQuestReady then makes
                // BeginEpicQuest(false) below play the reveal.
                InitEpicQuest();
                activeEpicQuestModel.DispatchModelSwapEvent();
            }
            
            // if current active epicquest model is still null, is set to be not visible, or has no sub quest chains, don't do anything
            if (activeEpicQuestModel.EpicQuestModel == null || !activeEpicQuestModel.EpicQuestModel.Def.Visible || subQuestChainsContainerView.SubQuestChainViews.Count == 0)
            {            
                // A quest with no chain views also leaves the log hidden.
                return;
            }

            // otherwise, if the log is still hidden, show it immediately so that there is no animation delay
            if (!isActive)
            {
                Show(false);
            }

            // we should show the entire new epic quest view instead
            if (newEpicQuestReady || !currentActiveEpicQuestStarted)
            {
                // Marks the quest as not started, so the next TryShow runs the reveal flow again
                // until BeginEpicQuest sets it true.
                currentActiveEpicQuestStarted = false;
                BeginEpicQuest(false);
            }
            else
            {
                // now that the log is shown, need to update the sub quest chain views now that a change to the quest model has occured
                updateQuestChainViews = true;
            }
        }

        /// <summary>
        /// Show UI
        /// </summary>
        /// <param name='immediate'>
        /// Immediate.
        /// </param>
        private void Show(bool immediate = false)
        {
            // Repeat calls while shown do nothing, so a fade already running is not restarted.
            if (isActive)
            {
                return;
            }

            // this is for the initial slot expansion animation, multiple subquests need to be able to updated while the
            // GameObject is actually deactivated in the scene... turn this back on if we are going to animate
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }

            epicQuestView.Show();
            
            // Colliders switched off by Hide come back only once the fade-in ends, or at once when
            // immediate.
            System.Action PostFade = delegate
            {
                if(disabledColliders != null)
                {
                    foreach(Collider c in disabledColliders)
                    {
                        c.enabled = true;
                    }
                    disabledColliders = null;
                }
            };
            
            if (immediate)
            {
                widget.alpha = 1f;
                PostFade();
            }
            else
            {
                FadeTo(1f, PostFade);
            }
            
            // Set before the fade ends, so a Hide during the fade-in still runs and cancels that
            // fade.
            isActive = true;
        }

        /// <summary>
        /// Fades to.
        /// </summary>
        /// <param name='destinationAlpha'>
        /// Destination alpha.
        /// </param>
        /// <param name='onComplete'>
        /// On complete.
        /// </param>
        private void FadeTo(float destinationAlpha, System.Action onComplete = null)
        {
            // Cancelling any tween on this object stops a running Show or Hide fade. The new fade
            // starts from the current alpha and always lasts tweenInOutTime.
            destinationAlpha = Mathf.Clamp01(destinationAlpha);
            LeanTween.cancel(gameObject);
            LeanTween.value(gameObject, widget.alpha, destinationAlpha, tweenInOutTime)
            .setOnUpdate((float alpha) => { widget.alpha = alpha; })
            .setOnComplete(onComplete);

        }

        /// <summary>
        /// Hide UI
        /// </summary>
        /// <param name='immediate'>
        /// Immediate.
        /// </param>
        public void Hide(bool immediate = false)
        {
            if (!isActive)
            {
                return;
            }
            
            // Only colliders enabled now are recorded, so colliders already off stay off after
            // Show. Hides without a Show in between add to the list, and one collider may appear
            // twice.
            IEnumerable<Collider> colliders = GetComponentsInChildren<Collider>().Where(c => c.enabled);
            disabledColliders = disabledColliders?.Concat(colliders).ToArray() ?? colliders.ToArray();
            foreach(Collider c in disabledColliders)
            {
                c.enabled = false;
            }

            
            if (immediate)
            {
                widget.alpha = 0f;
            }
            else
            {
                FadeTo(0f, null);
            }
            
            UpdateEntryClipping();
            
            // close quest details view if open
            if(questDetailsView != null)
            {
                // The details view is always hidden at once, whatever the immediate argument.
                questDetailsView.Hide(true);
            }
            
            isActive = false;
        }
        
        /// <summary>
        /// Reenable QuestLog
        /// </summary>
        public void Reenable(bool show)
        {
            // Clears the flag only. TryShow still does nothing unless the log is hidden.
            disabled = false;

            if(show)
            {
                TryShow();
            }
        }
        
        /// <summary>
        /// Disable QuestLog, either way hiding it
        /// </summary>
        public void Disable(bool hide = true)
        {
            // With hide false, the log stays visible but ignores model updates and TryShow.
            disabled = true;
                      
            if(hide)
            {
                Hide();
            }            
        }
        
        /// <summary>
        /// Starts the epic quest.
        /// </summary>
        /// <param name='questId'>
        /// Quest identifier.
        /// </param>
        public void StartEpicQuest(string questId)
        {
            // Starting an epic quest will cause new quest model swap in TalroraQuestManager.Update()
            // quest log disables itself until the log finishes hiding above, which is expected
            // since we will want to update quest views and begin them using a special animation
            Disable();
            TalroraQuestManager.TryActivateQuest(questId);            
        }

        private void UpdateEntryClipping()
        {
        }
        

        /// <summary>
        /// Whitelists the entry.
        /// </summary>
        /// <param name='questId'>
        /// Quest identifier.
        /// </param>
        public void WhitelistEntry(string questId)
        {
            // A matching epic quest id enables the first collider on the epic quest view. Every
            // other id goes to the chain container.
            if (activeEpicQuestModel != null && activeEpicQuestModel.EpicQuestDef != null && activeEpicQuestModel.EpicQuestDef.Id == questId)
            {
                epicQuestView.GetComponentInChildren<Collider>().enabled = true;
            }
            else
            {
                subQuestChainsContainerView.WhitelistEntry(questId);
            }
        }
        
        /// <summary>
        /// Updates the entry.
        /// </summary>
        /// <returns>
        /// The entry.
        /// </returns>
        /// <param name='questId'>
        /// Quest identifier.
        /// </param>
        public Transform UpdateEntry(string questId)
        {
            // TryShow may leave the log hidden, for example while disabled; the entry is returned
            // either way.
            if (!isActive)
            {
                TryShow();
            }
            
            if (activeEpicQuestModel != null && activeEpicQuestModel.EpicQuestDef != null && activeEpicQuestModel.EpicQuestDef.Id == questId)
            {
                return epicQuestView.Button.transform;
            }
            else
            {
                return subQuestChainsContainerView.GetEntry(questId);
            }
        }
        
        public void DisableColliders()
        {
            // Restores the previous set first, so a second call never passes a duplicate key to
            // Dictionary.Add, which throws.
            ReturnCollidersToPreviousState();
            
            Collider[] colliders = gameObject.GetComponentsInChildren<Collider>();           
            foreach (Collider col in colliders)
            {
                if (col.enabled)
                {
                    // Only enabled colliders are recorded, so every stored value is true and the
                    // restore re-enables exactly these.
                    changedColliders.Add(col, col.enabled);
                    col.enabled = false;
                }
            }
        }
        
        public void ReturnCollidersToPreviousState()
        {
            foreach(Collider col in changedColliders.Keys)
            {
                // Unity reports destroyed colliders as null, so they are skipped.
                if (col != null)
                {
                    col.enabled = changedColliders[col];
                }
            }
            
            changedColliders.Clear();
        }
        
        /// <summary>
        /// The base for all the custom yield instructions.
        /// </summary>
        private class BaseCustomYieldInstruction : CustomYieldInstruction
        {
            /// <summary>
            /// If <c> true </c> should keep waiting.
            /// </summary>
            protected bool shouldKeepWaiting = true;
                        
            /// <summary>
            /// Unity resumes the waiting coroutine on the first frame this reads false; each
            /// subclass clears the flag in its completion callback.
            /// </summary>
            public override bool keepWaiting
            {
                get
                {
                    return shouldKeepWaiting;
                }
            }
        }
        
        /// <summary>
        /// Custom yield instruction to play epic quest complete animation.
        /// </summary>
        private class PlayEpicQuestCompleteAnimation : BaseCustomYieldInstruction
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="QuestLogView.PlayEpicQuestCompleteAnimation"/> class.
            /// </summary>
            /// <param name='epicQuestView'>
            /// Epic quest view.
            /// </param>
            public PlayEpicQuestCompleteAnimation(QuestLogEpicQuestView epicQuestView)
            {
                // The animation starts when the instruction is constructed, which happens at the
                // yield.
                epicQuestView.ShowCompleteFlow(OnComplete);
            }

            private void OnComplete()
            {
                shouldKeepWaiting = false;
            }
        }
        
        /// <summary>
        /// Custom yield instrution to resize the background of the sub quest view container.
        /// </summary>
        private class ResizeQuestLogContainerBackground : BaseCustomYieldInstruction
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="QuestLogView.ResizeQuestLogContainerBackground"/> class.
            /// </summary>
            /// <param name='containerView'>
            /// Container view.
            /// </param>
            /// <param name='height'>
            /// Height.
            /// </param>
            public ResizeQuestLogContainerBackground(QuestLogSubQuestChainContainerView containerView, int height)
            {
                // The true argument animates the resize; waiting ends in its callback.
                containerView.ResizeBackground(height, true, OnBackgroundResized);
            }

            private void OnBackgroundResized()
            {
                shouldKeepWaiting = false;
            }
            
        }

        /// <summary>
        /// Custom yield instruction to play reveal animations on new sub quest chains.
        /// </summary>
        private class RevealNewSubQuestChains : BaseCustomYieldInstruction
        {
            /// <summary>
            /// The amount of time to wait between reveal animations.
            /// </summary>
            private const float REVEAL_DELAY = 0.2f;
            
            /// <summary>
            /// The number reveal animations complete.
            /// </summary>
            private int numRevealAnimationsComplete;
            
            
            /// <summary>
            /// The delay between reveals.
            /// </summary>
            private float delayBetweenReveals;
            
            /// <summary>
            /// The current sub quest chain to play animation on.
            /// </summary>
            private int currentSubQuestChainReveal;
            
            /// <summary>
            /// The sub quest chain views.
            /// </summary>
            private List<QuestLogSubQuestChainView> subQuestChainViews;
            
            /// <summary>
            /// Initializes a new instance of the <see cref="QuestLogView.RevealNewSubQuestChains"/> class.
            /// </summary>
            /// <param name='subQuestChainViews'>
            /// Sub quest chain views.
            /// </param>
            public RevealNewSubQuestChains(List<QuestLogSubQuestChainView> subQuestChainViews)
            {
                this.subQuestChainViews = subQuestChainViews;
                // Schedules one call per view at 0, 0.2, 0.4 s and so on; three views give 0, 0.2
                // and 0.4 s. Each call reveals the next index in order.
                for (int i = 0; i < subQuestChainViews.Count; i++)
                {
                    Core.DelayedCallController.DelayCall(delayBetweenReveals, OnRevealSubQuestChainView);
                    delayBetweenReveals += REVEAL_DELAY;
                }
            }

            private void OnRevealSubQuestChainView()
            {
                // Subscribed before playing, so a completion raised during PlayAnimation is still
                // counted.
                subQuestChainViews[currentSubQuestChainReveal].RevealAnimationCompleteEvent += OnRevealAnimationComplete;
                subQuestChainViews[currentSubQuestChainReveal].PlayAnimation("UI_Animation_HUDQuestLog_SpawnNewStack");
                currentSubQuestChainReveal++;
            }
            
            private void OnRevealAnimationComplete(QuestLogSubQuestChainView subQuestChainView)
            {
                subQuestChainView.RevealAnimationCompleteEvent -= OnRevealAnimationComplete;
                // Waiting ends when every view has reported its reveal as complete.
                if ((++numRevealAnimationsComplete) >= subQuestChainViews.Count)
                {
                    shouldKeepWaiting = false;
                }
            }
        }
        
        
        /// <summary>
        /// Updates the sub quest chain view.
        /// </summary>
        private class UpdateSubQuestChainView : BaseCustomYieldInstruction
        {
            private QuestLogSubQuestChainView subQuestChainView;
            
            public UpdateSubQuestChainView(QuestLogSubQuestChainView subQuestChainView)
            {
                this.subQuestChainView = subQuestChainView;
                
                // The chain state is updated here and reset in OnComplete on every path.
                subQuestChainView.SubQuestChainState.Update();
                
                // Only the first sub quest view decides the state. A null model finishes at once.
                SubQuestModel subQuestModel = subQuestChainView.SubQuestViews[0].Model;
                if(subQuestModel == null)
                {
                    OnComplete();
                    return;
                }
                
                int state = subQuestModel.CurrentState;
                subQuestChainView.SubQuestViews[0].UpdateProgressBar();
                
                // update view if quest is complete
                if (state >= (int)QuestState.RewardsGranted)
                {
                    // Subscribed before HandleQuestComplete, so the wait ends on the animated-out
                    // event. Every other state finishes in the same frame.
                    subQuestChainView.CompletedQuestAnimatedOutEvent += OnComplete;
                    subQuestChainView.HandleQuestComplete();
                }
                // update view if quest is ready to complete
                else if (state == (int)QuestState.AbleToComplete)
                {
                    subQuestChainView.HandleQuestAbleToComplete();
                    OnComplete();
                }
                // update view if quest has been (at least partially) completed
                else if (state == (int)QuestState.InProgress)
                {
                    subQuestChainView.HandleQuestInProgress();
                    OnComplete();
                }
                // update view if quest is available
                else if (state == (int)QuestState.Available)
                {
                    subQuestChainView.HandleQuestAvailable();
                    OnComplete();
                }
                else
                {
                    OnComplete();
                }
            }

            private void OnComplete()
            {
                subQuestChainView.SubQuestChainState.Reset();
                shouldKeepWaiting = false;
            }
        }
    }
}
