/*
 * Shows the details of one sub-quest: title, summary, whether it is ready to finish,
 * search-and-find text, rewards and a requirement panel. Init must run first. It builds the item
 * and meter cell pools and maps each requirement state name to a requirement view. Show stores the
 * quest and completion callback, picks a requirement state from the quest type and requirement
 * count, initialises that view with this instance, refreshes everything and subscribes to quest
 * state changes. Hide unsubscribes and cleans up every requirement view. Dispose releases both
 * pools and the mapped views.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using System;

using gs;

using Talrora.DataModel;
using Talrora.Managers;
using Talrora.Utils;
using Talrora.UI;
using Talrora.UI.State;

using Core.Pool;

namespace Talrora.GameStates.World
{
    /// <summary>
    /// Dumb view to show detailed quest information.
    /// Dynamically configures itself based on incoming data without much intervention.
    /// </summary>
    public class QuestDetailsView : BaseMenu, System.IDisposable
    {
        #region Overrides

        /// <summary>
        /// Assumes Init has already created both pools. The base is disposed first, then the pools,
        /// then each mapped requirement view.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            itemCellPool.Dispose();
            meterCellPool.Dispose();

            foreach (string key in stateToQuestReqView.Keys)
            {
                var reqView = stateToQuestReqView[key];
                // The binary state is mapped to null because it has no view object, so null
                // entries are skipped.
                if (reqView != null)
                {
                    reqView.Dispose();
                }
            }
            activeReqView = null;
        }

        #endregion


        #region Members
        private static gs.log.Logger logger = LoggerFactory.GetLogger<QuestDetailsView>();

        public static readonly string ASSET_ID = "QuestDetailsView";

        /// <summary>
        /// Initial number of cells each pool is created with.
        /// </summary>
        private const int INITIAL_POOL_AMT = 3;

        /// <summary>
        /// State names handed to searchAndFindSC depending on the quest's SearchAndFind flag.
        /// </summary>
        public const string STATE_SEARCHANDFIND_ACTIVE = "SearchAndFindActive";
        public const string STATE_SEARCHANDFIND_INACTIVE = "SearchAndFindInactive";

        /// <summary>
        /// State names handed to readyToFinishSC by UpdateView.
        /// </summary>
        public const string STATE_READY = "Ready";
        public const string STATE_NOTREADY = "NotReady";

        /// <summary>
        /// Requirement state names. They serve both as keys into stateToQuestReqView and as states
        /// of questRequirementLayoutSC.
        /// </summary>
        public const string STATE_REQ_TURN_IN = "TurnIn";
        public const string STATE_REQ_DO_METER_1 = "DoMeter1";
        public const string STATE_REQ_DO_METER_2 = "DoMeter2";
        public const string STATE_REQ_DO_METER_3 = "DoMeter3";
        public const string STATE_REQ_DO_BINARY = "DoBinary";

        [SerializeField]
        private UIWidget uiWidget = null;

        [SerializeField]
        private UIWidget noseWidget = null;

        [SerializeField]
        private UIWidget baseWidget = null;

        [Space]
        [SerializeField]
        private QuestRewardsView questRewardsView = null;

        [Space]
        [SerializeField]
        private UIStateController readyToFinishSC = null;

        [SerializeField]
        private UIStateController searchAndFindSC = null;

        [SerializeField]
        private UIStateController questRequirementLayoutSC = null;

        [Space]
        [SerializeField]
        private UILayout uiLayout = null;

        [Space]
        [SerializeField]
        private TextMeshPro questTitleLabel = null;

        [SerializeField]
        private TextMeshPro questDescLabel = null;

        [SerializeField]
        private TextMeshPro questSearchAndFindLabel = null;

        [SerializeField]
        private UIButton completeButton = null;

        [Space]
        [SerializeField]
        private QuestReqItemCell reqItemCellTemplate = null;

        [SerializeField]
        private QuestReqMeterCell reqMeterCellTemplate = null;

        [Space]
        [SerializeField]
        private QuestReqItemTurnInView reqItemTurnInView = null;

        [SerializeField]
        private QuestReqMeteredView reqItemMeteredView1 = null;

        [SerializeField]
        private QuestReqMeteredView reqItemMeteredView2 = null;

        [SerializeField]
        private QuestReqMeteredView reqItemMeteredView3 = null;

        /// <summary>
        /// Filled by Init. STATE_REQ_DO_BINARY is present with a null value, so looking it up
        /// succeeds but yields no view.
        /// </summary>
        private Dictionary<string, IQuestReqView> stateToQuestReqView = new Dictionary<string, IQuestReqView>();

        /// <summary>
        /// Replaced on every Show. CompleteQuest invokes it with the current quest id.
        /// </summary>
        private System.Action<string> completeQuestClickedCallback;

        #region Views

        #region ItemView

        // TurnIn

        private GameObjectPool<QuestReqItemCell> itemCellPool;

        #endregion

        #region Meter

        private GameObjectPool<QuestReqMeterCell> meterCellPool;

        #endregion

        #endregion

        #endregion

        #region Accessors

        /// <summary>
        /// Set by Show. While it is null, UpdateView does nothing.
        /// </summary>
        public SubQuestDef CurrentSubQuestDef { get; private set; }

        public UIButton CompleteButton
        {
            get { return completeButton; }
        }
        /// <summary>
        /// The view picked by SetActiveReqView. It is null for the binary state and after
        /// ResetReqViews.
        /// </summary>
        private IQuestReqView activeReqView;
        /// <summary>
        /// Set false by Init and true by Show.
        /// </summary>
        private bool isShowing = false;

        public bool IsShowing
        {
            get { return isShowing; }
        }

        public QuestRewardsView QuestRewardsView
        {
            get { return questRewardsView; }
        }
        #endregion

        #region Initialization

        /// <summary>
        /// Order matters: the pools are built from the templates before the templates are
        /// deactivated.
        /// </summary>
        public void Init()
        {
            this.isShowing = false;

            this.gameObject.SetActive(false);

            this.itemCellPool = new GameObjectPool<QuestReqItemCell>(this.reqItemCellTemplate, INITIAL_POOL_AMT);
            this.meterCellPool = new GameObjectPool<QuestReqMeterCell>(this.reqMeterCellTemplate, INITIAL_POOL_AMT);

            // Hides the templates themselves so they never appear as visible cells.
            this.reqItemCellTemplate.gameObject.SetActive(false);
            this.reqMeterCellTemplate.gameObject.SetActive(false);

            // Dictionary.Add throws on a duplicate key, so clearing first lets Init run again
            // without failing.
            stateToQuestReqView.Clear();

            stateToQuestReqView.Add(STATE_REQ_TURN_IN, this.reqItemTurnInView);
            stateToQuestReqView.Add(STATE_REQ_DO_METER_1, this.reqItemMeteredView1);
            stateToQuestReqView.Add(STATE_REQ_DO_METER_2, this.reqItemMeteredView2);
            stateToQuestReqView.Add(STATE_REQ_DO_METER_3, this.reqItemMeteredView3);
            stateToQuestReqView.Add(STATE_REQ_DO_BINARY, null);

            // Calls the one-argument Init overload with null after the local setup is done.
            this.Init(null);
        }
        #endregion

        #region BaseMenu Overrides - Showing & Hiding

        /// <summary>
        /// The requirement view is chosen and initialised before UpdateView, so the refresh reaches
        /// the newly active view.
        /// </summary>
        public void Show(SubQuestDef subQuestDef, System.Action<string> completeQuestClickedCallback)
        {
            this.isShowing = true;
            this.completeQuestClickedCallback = completeQuestClickedCallback;

            // Update with new information.
            this.CurrentSubQuestDef = subQuestDef;

            SetActiveReqView();
            if (activeReqView != null)
            {
                activeReqView.Init(this);
            }

            UpdateView();

            // Event callback after we set the "CurrentSubQuestDef" so we can early out.
            TalroraQuestManager.OnQuestStateChanged += TalroraQuestManager_OnQuestStateChanged;
            // Calls the parameterless Show after the content is ready.
            this.Show();
        }

        public override void Hide(bool immediate = false)
        {
            base.Hide(immediate);

            // Drop earlier access to event, clear stuff now.
            TalroraQuestManager.OnQuestStateChanged -= TalroraQuestManager_OnQuestStateChanged;
            // Calls Cleanup on every mapped view, not only the active one, and clears
            // activeReqView.
            this.ResetReqViews();
        }
        #endregion

        #region Adjusting Position

        /// <summary>
        /// Moves the nose vertically to the given world y, keeping its x and z. It then clamps the
        /// nose inside the base widget's inner area, which is the height less border.y at the top
        /// and at the bottom. The nose's local y is compared with values built from the base's
        /// local y, so both are treated as sharing one parent space. It returns the resulting world
        /// position, or Vector3.zero when there is no nose widget.
        /// </summary>
        public Vector3 SetNosePosition(Vector3 position)
        {
            if (noseWidget == null)
            {
                return Vector3.zero;
            }
            noseWidget.cachedTransform.position = new Vector3(noseWidget.cachedTransform.position.x, position.y, noseWidget.cachedTransform.position.z);

            // Example: with a base local y of 0, height 200 and border.y 10, the inner top is 90
            // and the inner bottom is -90.
            float baseWidgetInnerTopX = baseWidget.cachedTransform.localPosition.y + (baseWidget.height * 0.5f) - baseWidget.border.y;
            float baseWidgetInnerBotY = baseWidget.cachedTransform.localPosition.y - (baseWidget.height * 0.5f) + baseWidget.border.y;
            float halfHeight = noseWidget.height * 0.5f;

            // Continuing the example: a nose of height 40 (halfHeight 20) at local y 80 reaches
            // 100, which exceeds 90, so it is moved to 70.
            if (noseWidget.cachedTransform.localPosition.y + halfHeight > baseWidgetInnerTopX)
            {
                noseWidget.cachedTransform.localPosition = new Vector3(noseWidget.cachedTransform.localPosition.x, baseWidgetInnerTopX - halfHeight, noseWidget.cachedTransform.localPosition.z);
            }
            else if (noseWidget.cachedTransform.localPosition.y - halfHeight < baseWidgetInnerBotY)
            {
                noseWidget.cachedTransform.localPosition = new Vector3(noseWidget.cachedTransform.localPosition.x, baseWidgetInnerBotY + halfHeight, noseWidget.cachedTransform.localPosition.z);
            }
            
            return noseWidget.cachedTransform.position;
        }

        #endregion

        #region UI

        /// <summary>
        /// Rebuilds the labels, state controllers, rewards and active requirement view from
        /// CurrentSubQuestDef and the quest manager's current state, then lays the content out
        /// again.
        /// </summary>
        public void UpdateView()
        {
            if (this.CurrentSubQuestDef == null)
            {
                return;
            }

            this.questTitleLabel.text = LocalizationUtils.Get(this.CurrentSubQuestDef.TitleId);
            this.questDescLabel.text = LocalizationUtils.Get(this.CurrentSubQuestDef.SummaryId);

            // Cache important values.
            int questState = TalroraQuestManager.GetQuestState(this.CurrentSubQuestDef.Id);
            // Any state value at or above AbleToComplete counts as ready, not just that exact
            // state.
            this.readyToFinishSC.ChangeState(questState >= (int)QuestState.AbleToComplete ? STATE_READY : STATE_NOTREADY);
            this.searchAndFindSC.ChangeState(this.CurrentSubQuestDef.SearchAndFind ? STATE_SEARCHANDFIND_ACTIVE : STATE_SEARCHANDFIND_INACTIVE);

            // The label is filled even when search-and-find is inactive. The state controller
            // decides whether it shows.
            questSearchAndFindLabel.text = LocalizationUtils.Get(this.CurrentSubQuestDef.ExtraStringId);

            UpdateRewardsView();

            if (activeReqView != null)
            {
                activeReqView.UpdateView();
            }

            // Sets the flag and calls Reposition directly so the layout reflects the new text in
            // this frame.
            uiLayout.repositionNow = true;
            uiLayout.Reposition();
        }

        private void UpdateRewardsView()
        {
            // Rewards are re-initialised on every refresh.
            this.questRewardsView.Init(this.CurrentSubQuestDef);
        }

        private void TalroraQuestManager_OnQuestStateChanged(object sender, System.EventArgs e)
        {
            // This is a direct cast, so arguments of another type throw here. The null check then
            // filters out null arguments, and the id check ignores events for other quests.
            var questEventArgs = (gs.quest.QuestEventArgs)e;
            if (questEventArgs != null && this.CurrentSubQuestDef != null && questEventArgs.Id == this.CurrentSubQuestDef.Id)
            {
                UpdateView();
            }
        }
        #endregion

        #region Quest
        /// <summary>
        /// Only forwards to CompleteQuest.
        /// </summary>
        private void OnComplete()
        {
            CompleteQuest();
        }

        private void CompleteQuest()
        {
            if (this.completeQuestClickedCallback != null)
            {
                // Dereferences CurrentSubQuestDef, so it relies on Show having set a quest.
                this.completeQuestClickedCallback(this.CurrentSubQuestDef.Id);
            }
        }
        #endregion

        #region Req

        private void ResetReqViews()
        {
            foreach (string key in stateToQuestReqView.Keys)
            {
                var reqView = stateToQuestReqView[key];
                if (reqView != null)
                {
                    reqView.Cleanup();
                }
            }
            activeReqView = null;
        }

        private string GetActiveReqState()
        {
            // The type strings are compared with case-sensitive equality. Any type other than
            // these two falls to the binary state at the end.
            if (this.CurrentSubQuestDef.QuestType == "action")
            {
                // For "action", the state is chosen by requirement count. Zero requirements gives
                // binary.
                if (this.CurrentSubQuestDef.CompletionReqList.Count == 0)
                {
                    return STATE_REQ_DO_BINARY;
                }
                else if (this.CurrentSubQuestDef.CompletionReqList.Count == 1)
                {
                    BaseQuestDef.CompletionReqDef itemReqDef = this.CurrentSubQuestDef.CompletionReqList[0];

                    // A single requirement with ItemValue 1 or less is a simple done/not-done
                    // task, so it is binary. With ItemValue 5 it becomes METER_1.
                    if (itemReqDef.ItemValue <= 1)
                    {
                        return STATE_REQ_DO_BINARY;
                    }
                    else
                    {
                        return STATE_REQ_DO_METER_1;
                    }
                }
                else if (this.CurrentSubQuestDef.CompletionReqList.Count == 2)
                {
                    return STATE_REQ_DO_METER_2;
                }
                else if (this.CurrentSubQuestDef.CompletionReqList.Count == 3)
                {
                    return STATE_REQ_DO_METER_3;
                }
            }
            else if (this.CurrentSubQuestDef.QuestType == "itemturnin")
            {
                return STATE_REQ_TURN_IN;
            }

            return STATE_REQ_DO_BINARY;
        }

        /// <summary>
        /// Always resets all requirement views first, so only one view is active at a time.
        /// </summary>
        private void SetActiveReqView()
        {
            // First, clean up what we have;
            ResetReqViews();

            // Second, set what state we need to use
            string reqState = GetActiveReqState();

            // Third - configure the UIStateController and get our active ReqView instance.
            this.questRequirementLayoutSC.ChangeState(reqState);

            this.activeReqView = null;
            // TryGetValue writes straight into the field. For the binary key it succeeds with a
            // null value, so no error is logged. Only a state missing from the map forces the
            // layout back to binary and logs an error.
            if (!this.stateToQuestReqView.TryGetValue(reqState, out this.activeReqView))
            {
                this.activeReqView = null;
                this.questRequirementLayoutSC.ChangeState(STATE_REQ_DO_BINARY);
                logger.Error("Could not find a Requirement View for state '{0}'!", reqState);
            }
        }

        #region ItemView

        /// <summary>
        /// Cells come from the item pool, and each one must be returned with FreeQuestReqItemCell
        /// to be reused.
        /// </summary>
        public QuestReqItemCell GetQuestReqItemCell()
        {
            return this.itemCellPool.Get();
        }

        public void FreeQuestReqItemCell(QuestReqItemCell itemCell)
        {
            this.itemCellPool.Free(itemCell);
        }

        #endregion

        #region Meter

        /// <summary>
        /// Same Get/Free pairing for meter cells, backed by meterCellPool.
        /// </summary>
        public QuestReqMeterCell GetQuestReqMeterCell()
        {
            return this.meterCellPool.Get();
        }

        public void FreeQuestReqMeterCell(QuestReqMeterCell meterCell)
        {
            this.meterCellPool.Free(meterCell);
        }

        #endregion

        #endregion
    }
}
