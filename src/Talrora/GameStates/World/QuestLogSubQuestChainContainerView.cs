/*
 * Manages the list of sub-quest chain views for the active epic quest. Init stores the
 * background's current height as its maximum, hides both templates and builds a pool from each;
 * each chain view comes from one pool and receives the other pool to draw its entries from.
 * CreateSubquestChainViews rebuilds the list from the chains that are not complete and sizes the
 * background. ResizeBackground keeps heights between 0 and that maximum and switches the
 * background's alpha when the height crosses zero. Selection, lookup and whitelisting search every
 * chain's entries by quest id, and chain selection events and scroll drags are forwarded to the
 * parent QuestLogView.
 */
using gs;
using Core.Pool;
using System.Collections.Generic;
using UnityEngine;
using Talrora.DataModel;
using System;
using System.Linq;


namespace Talrora.GameStates.World
{
    public class QuestLogSubQuestChainContainerView : MonoBehaviour
    {
        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<QuestLogSubQuestChainContainerView>();

        //-----------------------------------------------------------------------------------------
        //Fields

        //Pool
        private const int POOL_INITIAL_COUNT = 3;

        /// <summary>
        /// Prototype for pooled chain views. Init moves it under this object and deactivates it.
        /// </summary>
        [SerializeField]
        private QuestLogSubQuestChainView subQuestChainViewTemplate = null;

        [SerializeField]
        private QuestLogSubQuestView subQuestViewTemplate = null;
        /// <summary>
        /// Pools created in Init and disposed in Dispose. Chain views come from the first pool, and
        /// each chain takes its entries from the second.
        /// </summary>
        private GameObjectPool<QuestLogSubQuestChainView> subQuestChainViewEntryPool;
        private GameObjectPool<QuestLogSubQuestView> subQuestEntryPool;

        //References
        private QuestLogView parentView;

        [SerializeField]
        private UIWidget scrollContainerWidget = null;

        [SerializeField]
        private UILayout scrollContainerLayout = null;

        [SerializeField]
        private UIScrollView scrollView = null;
        //display/layout
        private const int MAX_CHAINS_BEFORE_SCROLL = 3;

        /// <summary>
        /// Extra height added to the layout's height when the background is sized to fit it.
        /// </summary>
        [SerializeField]
        private int backgroundResizePadding = 50;

        [SerializeField]
        private UIWidget backgroundWidget = null;
        /// <summary>
        /// The background's height as captured in Init. ResizeBackground never sets a height above
        /// this value.
        /// </summary>
        private int backgroundWidgetMaxHeight;

        //Model
        private List<QuestLogSubQuestChainView> subQuestChainViews = new List<QuestLogSubQuestChainView>();

        public QuestLogView ParentView
        {
            get
            {
                return parentView;
            }
        }

        public UIWidget ScrollContainerWidget
        {
            get { return scrollContainerWidget; }
        }

        public List<QuestLogSubQuestChainView> SubQuestChainViews
        {
            get
            {
                return subQuestChainViews;
            }
        }

        /// <summary>
        /// Builds a new filtered list on every access, so callers get a snapshot rather than a live
        /// view.
        /// </summary>
        public List<QuestLogSubQuestChainView> ActiveSubQuestChainViews
        {
            get
            {
                return subQuestChainViews.Where(x => IsQuestChainActive(x)).ToList();
            }
        }

        public int BackgroundResizePadding
        {
            get
            {
                return backgroundResizePadding;
            }
        }

        public UIWidget BackgroundWidget
        {
            get
            {
                return backgroundWidget;
            }
        }

        //cached data structures
        private ActiveEpicQuestModel activeEpicQuestModel;

        /// <summary>
        /// Panel depth of the entry template as read in Init. It is passed to every chain view so
        /// it can reset its entries' depth.
        /// </summary>
        private int startingSubquestEntryDepth = 0;

        private string epicQuestId;


        //====================================   PUBLIC   =========================================
        //-----------------------------------------------------------------------------------------
        public void Init(ActiveEpicQuestModel activeEpicQuestModel, QuestLogView parentView)
        {
            this.activeEpicQuestModel = activeEpicQuestModel;
            this.parentView = parentView;

            // Must be read before any resize, because it is the upper bound used by
            // ResizeBackground.
            backgroundWidgetMaxHeight = backgroundWidget.height;

            //Disable template
            subQuestChainViewTemplate.transform.SetParent(this.transform, false);
            subQuestChainViewTemplate.gameObject.SetActive(false);

            subQuestViewTemplate.transform.SetParent(this.transform, false);
            subQuestViewTemplate.gameObject.SetActive(false);

            //store depth of subquest entry for reset
            startingSubquestEntryDepth = subQuestViewTemplate.UiPanel.depth;

            // Each pool starts with POOL_INITIAL_COUNT (3) instances built from its template.
            subQuestChainViewEntryPool = new GameObjectPool<QuestLogSubQuestChainView>(subQuestChainViewTemplate, POOL_INITIAL_COUNT);
            subQuestEntryPool = new GameObjectPool<QuestLogSubQuestView>(subQuestViewTemplate, POOL_INITIAL_COUNT);

            //add the deselect sub quest function so we can clean the selection if the user drags the scroll view
            scrollView.onDragStarted += parentView.OnDeselectSubQuests;
        }

        public void Dispose()
        {
            epicQuestId = null;
            //Clear out pool
            if (subQuestChainViewEntryPool != null)
            {
                subQuestChainViewEntryPool.Dispose();
                subQuestChainViewEntryPool = null;
            }
            if (subQuestEntryPool != null)
            {
                subQuestEntryPool.Dispose();
                subQuestEntryPool = null;
            }

            // Removes the same handler that Init added, so parentView must still be the one given
            // to Init.
            scrollView.onDragStarted -= parentView.OnDeselectSubQuests;
        }

        /// <summary>
        /// A chain with no entries is inactive. A chain whose first entry is the final quest of its
        /// chain counts only when it is the sole chain. For example, with three chains where one
        /// starts on its final quest, two are active.
        /// </summary>
        private bool IsQuestChainActive(QuestLogSubQuestChainView subQuestChainView)
        {
            if (subQuestChainView.SubQuestViews.Count == 0)
            {
                return false;
            }

            return
                !subQuestChainView.SubQuestViews[0].Model.Def.FinalQuestChainQuest ||
                (subQuestChainView.SubQuestViews[0].Model.Def.FinalQuestChainQuest && subQuestChainViews.Count == 1);
        }

        //-------------------    adding/removing quest and sub quest views  -----------------------
        //-----------------------------------------------------------------------------------------
        public void AddSubQuestChainView(SubQuestChainModel subQuestChainModel, bool showImmediately)
        {
            QuestLogSubQuestChainView subQuestChainView = subQuestChainViewEntryPool.Get();
            subQuestChainView.transform.SetParent(scrollContainerLayout.transform, false);
            // The chain gets the shared entry pool and the stored depth so it can build and reset
            // its entry views.
            subQuestChainView.Init(subQuestChainModel, subQuestEntryPool, startingSubquestEntryDepth);
            subQuestChainView.SubQuestSelectedEvent += parentView.OnShowQuestDetails;
            subQuestChainView.SubQuestDeselectedEvent += parentView.OnDeselectSubQuests;
            // The view stays hidden unless showImmediately is set and the model has an active
            // sub-quest. A hidden view is still added to the list and takes part in layout.
            subQuestChainView.gameObject.SetActive(showImmediately && subQuestChainModel.Active != null);
            subQuestChainViews.Add(subQuestChainView);
            // The layout is repositioned after every add, so it reflects the new entry
            // immediately.
            scrollContainerLayout.Reposition();
        }

        public void RemoveSubQuestChainView(QuestLogSubQuestChainView subQuestChainView)
        {
            if (subQuestChainView == null)
            {
                return;
            }

            // Removed from the list before it is freed, so lookups can no longer reach a pooled
            // view.
            subQuestChainViews.Remove(subQuestChainView);
            FreeSubQuestChainView(subQuestChainView);
        }

        private void FreeSubQuestChainView(QuestLogSubQuestChainView subQuestChainView)
        {
            // Handlers are removed before the view returns to the pool, so a reused view does not
            // keep calling the parent from a previous use.
            subQuestChainView.SubQuestSelectedEvent -= parentView.OnShowQuestDetails;
            subQuestChainView.SubQuestDeselectedEvent -= parentView.OnDeselectSubQuests;
            subQuestChainView.Dispose();
            subQuestChainViewEntryPool.Free(subQuestChainView);
        }

        /// <summary>
        /// Create the sub quest chain views and have them ready to add based on the active quest model, mainly to set them ready to animate in if the user want an animate in effect
        /// </summary>
        /// <param name="show">Pass true if you want to show the quest</param>
        public void CreateSubquestChainViews(bool show)
        {
            // Any existing views are freed first, so calling this again rebuilds the list instead
            // of adding duplicates.
            ClearSubquestChainViews();

            foreach (SubQuestChainModel subQuestChainModel in activeEpicQuestModel.EpicQuestModel.SubQuestChains)
            {
                // Completed chains get no view.
                if (subQuestChainModel.IsCompleted)
                {
                    continue;
                }

                AddSubQuestChainView(subQuestChainModel, show);
            }

            // When shown, the background fits the layout plus padding, capped by the maximum
            // height. When hidden, it collapses to 0, and UpdateBackgroundVisibility sets its
            // alpha to 0.
            if (show)
            {
                ResizeBackground(ScrollContainerWidget.height + BackgroundResizePadding, false);
            }
            else
            {
                ResizeBackground(0, false);
            }
        }

        public void ClearSubquestChainViews()
        {
            // All views are freed first and the list is cleared afterwards, so the list is never
            // modified while it is being looped over.
            foreach (QuestLogSubQuestChainView subQuestChainView in subQuestChainViews)
            {
                FreeSubQuestChainView(subQuestChainView);
            }

            subQuestChainViews.Clear();
        }

        //----------------------------   UI interaction methods    --------------------------------
        //-----------------------------------------------------------------------------------------
        public void SizeBackgroundToUILayoutHeight(bool animate, System.Action completeCallback = null)
        {
            ResizeBackground(scrollContainerWidget.height + backgroundResizePadding, animate, completeCallback);
        }

        public void ResizeBackground(int newHeight, bool animate, System.Action completeCallback = null)
        {
            // Clamps the requested height to the range 0 to backgroundWidgetMaxHeight. With a
            // maximum of 400, a request of 520 becomes 400 and a request of -10 becomes 0.
            newHeight = Math.Max(Math.Min(newHeight, backgroundWidgetMaxHeight), 0);
            if (animate)
            {
                // The animated path eases from the current height to the target over 0.5 seconds.
                // The completion callback runs when the tween ends.
                LeanTween.value(this.gameObject, backgroundWidget.height, newHeight, 0.5f).setEase(LeanTweenType.easeOutQuad).setOnUpdate(OnResizeBackgroundUpdate).setOnComplete(completeCallback);
            }
            else
            {
                // The immediate path sets the height and visibility and calls the callback before
                // returning.
                backgroundWidget.height = newHeight;
                UpdateBackgroundVisibility(newHeight);
                if (completeCallback != null)
                {
                    completeCallback();
                }
            }
        }

        private void OnResizeBackgroundUpdate(float value)
        {
            // The tweened float is truncated to whole pixels for the widget's height.
            backgroundWidget.height = (int)value;

            UpdateBackgroundVisibility(value);
        }

        private void UpdateBackgroundVisibility(float height)
        {
            // Alpha changes only when the height crosses zero: a height of 0 or less hides the
            // background, and any positive height makes it fully opaque.
            if (backgroundWidget.alpha > 0 && height <= 0)
            {
                backgroundWidget.alpha = 0;
            }
            else if (backgroundWidget.alpha < 1 && height > 0)
            {
                backgroundWidget.alpha = 1;
            }
        }

        public void WhitelistEntry(string questId)
        {
            // Enables the entry's collider so it can receive input. An id with no matching entry
            // logs a warning and changes nothing.
            QuestLogSubQuestView view = FindSubQuestView(questId);

            if (view == null)
            {
                logger.Warn("Attempting to whitelist a quest entry that is not active");
                return;
            }

            EnsureVisiblity(view);

            // Enables the first Collider found on the entry or its children.
            view.GetComponentInChildren<Collider>().enabled = true;
        }

        private void EnsureVisiblity(QuestLogSubQuestView view)
        {
            //scrolling disabled
        }

        /// <summary>
        /// Returns the transform of the entry's button collider, or null when no entry has this id.
        /// </summary>
        public Transform GetEntry(string questId)
        {
            QuestLogSubQuestView view = FindSubQuestView(questId);
            if (view != null)
            {
                EnsureVisiblity(view);
                return view.ButtonCollider.transform;
            }
            return null;
        }

        /// <summary>
        /// Updates the quest log's entry clipping to match the current scroll position.
        /// </summary>
        public void UpdateEntryClipping()
        {
            //scrolling disabled
        }

        public bool IsSubQuestSelected(string questId)
        {
            QuestLogSubQuestView subQuestView = FindSubQuestView(questId);
            if (subQuestView != null)
            {
                return subQuestView.Selected;
            }

            return false;
        }

        /// <summary>
        /// Does not clear earlier selections. In each chain only the first entry with the id is
        /// marked, and that chain plays its selected animation. If several chains hold the id, each
        /// is marked and the last one found is returned; null means no match.
        /// </summary>
        public QuestLogSubQuestView SelectQuest(string questId)
        {
            QuestLogSubQuestView selectAutoPrompt = null;

            foreach (QuestLogSubQuestChainView chain in subQuestChainViews)
            {
                bool foundInChain = false;

                foreach (QuestLogSubQuestView view in chain.SubQuestViews)
                {
                    if (view.Model.Def.Id == questId)
                    {
                        selectAutoPrompt = view;
                        foundInChain = true;
                        view.Selected = true;

                        break;
                    }
                }
                if (foundInChain)
                {
                    chain.PlaySelected();
                }
            }

            return selectAutoPrompt;
        }

        /// <summary>
        /// Every entry is deselected. Only chains that had a selected entry play their deselect
        /// animation.
        /// </summary>
        public void DeselectSubQuests()
        {
            bool selected = false;


            foreach (QuestLogSubQuestChainView chain in subQuestChainViews)
            {
                selected = false;

                foreach (QuestLogSubQuestView view in chain.SubQuestViews)
                {
                    selected |= view.Selected;
                    view.Deselected();
                }
                if (selected)
                {
                    chain.PlayDeselected();
                }
            }
        }

        private void RepositionScrollView()
        {
            scrollContainerLayout.repositionNow = true;
            scrollView.UpdatePosition();
        }

        public void RepositionLayout()
        {
            scrollContainerLayout.Reposition();
        }

        /// <summary>
        /// Linear search in list order that returns the first entry with a matching id, or null.
        /// </summary>
        public QuestLogSubQuestView FindSubQuestView(string questId)
        {
            foreach (QuestLogSubQuestChainView chainView in subQuestChainViews)
            {
                foreach (QuestLogSubQuestView subView in chainView.SubQuestViews)
                {
                    if (subView.Model.Def.Id == questId)
                    {
                        return subView;
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Scrolling is enabled only when more than MAX_CHAINS_BEFORE_SCROLL (3) chains are active.
        /// Four active chains enable it; three or fewer disable it.
        /// </summary>
        public void TryEnableScrollView()
        {
            scrollView.enabled = (ActiveSubQuestChainViews.Count > MAX_CHAINS_BEFORE_SCROLL);
        }

        public string EpicQuestId
        {
            get
            {
                return epicQuestId;
            }
        }
    }
}
