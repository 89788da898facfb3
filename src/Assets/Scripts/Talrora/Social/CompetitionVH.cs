/*
 * Drives the clan competition menu. Init loads and instantiates one content panel per tab, plus a
 * tooltip and a global leaderboard popup, under contentTarget, then hands the menu to each tab
 * controller in uiControllers. Show continues only once CompetitionDataManager reports loaded
 * data; it then subscribes to tab-click and competition start/end events and opens either the
 * first tab or the end-of-competition tab. A tab click goes through HandleEvent to the active
 * ICompetitionUC, which may redirect it; otherwise UpdateUIController switches to the controller
 * at the tab's index. Update refreshes score and countdown each frame, Hide unsubscribes, and
 * Dispose releases controllers and loaded assets.
 */
using gs;
using System;
using System.Collections.Generic;
using Talrora.UI;
using Talrora.Managers;
using Talrora.GameStates.World;
using Talrora.Social.Clans;
using Talrora.Social.Competitions;
using Talrora.Utils;
using UnityEngine;

namespace Talrora.Social
{
    public class CompetitionVH : BaseMenu, Core.IEventHandler
    {
        public const string ASSET_ID = "SocialCompetitionContainer";

        private const string TIME_ENDED_LOC = "GuildCompetitionComplete_Time_Ended";

        /// <summary>
        /// Tab indices double as indices into AssetIds and uiControllers, so these constants, the
        /// first five AssetIds entries and the controller array must stay in the same order.
        /// </summary>
        public const int TASK_TAB           = 0;
        public const int STANDINGS_TAB      = 1;
        public const int LEAGUE_TAB         = 2;
        public const int REWARD_TAB         = 3;
        public const int LEADERBOARD_TAB    = 4;

        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<CompetitionVH>();

        /// <summary>
        /// Builds a new array on every read. Entries 0 to 4 follow the tab constants, index 5 is
        /// the tooltip and index 7 is the global leaderboard popup.
        /// </summary>
        public static string[] AssetIds
        {
            get
            {
                var result = new string[] {
                "SocialCompetition_TasksPanel",
                "SocialCompetition_CompetitionPanel",
                "SocialCompetition_BadgesPanel",
                "SocialCompetition_RewardsPanel",
                "SocialCompetition_MyClubsPanel",
                "SocialCompetitionToolTip",
                "SocialCompetition_FundraiserComplete",
                "SocialCompetition_GlobalLeaderboardPopup",
                };

                return result;
            }
        }

        [HeaderAttribute("Competition")]
        [SerializeField]
        private TMPro.TextMeshPro timerLabel;

        [SerializeField]
        private TMPro.TextMeshPro scoreLabel;

        [SerializeField]
        private SocialHubTabContainer tabContainer;

        public SocialHubTabContainer TabContainer
        {
            get { return tabContainer; }
        }

        [SerializeField]
        private Transform contentTarget;

        public TaskContentVH TaskContent { get; private set; }

        public ClanStandingsVH ClanStandings { get; private set; }

        public LeagueContentVH LeagueContent { get; private set; }

        public CompetitionRewardsVH RewardContent { get; private set; }

        public ClanLeaderboardVH ClanLeaderboard { get; private set; }

        public CompetitionTooltip Tooltip { get; private set; }

        public GlobalLeaderboardVH GlobalLeaderboard { get; private set; }

        [SerializeField]
        private ClanBadgeRenderer badgeRenderer;

        /// <summary>
        /// Controller for the tab on screen. It stays null until UpdateUIController assigns one,
        /// which is why Update and Hide check it before calling.
        /// </summary>
        private ICompetitionUC currentUIController;

        /// <summary>
        /// Indexed by tab number, so UpdateUIController picks uiControllers[CurrentTab]. Init and
        /// Dispose skip null entries, and UpdateUIController logs an error for them.
        /// </summary>
        public ICompetitionUC[] uiControllers = 
        {
            new CompetitionTaskUC(),
            new StandingsUC(),
            new LeagueContentUC(),
            new CompetitionRewardUC(),
            new ClanLeaderboardUC(),
        };

        /// <summary>
        /// Load ids returned by each LoadAsset call, kept so UnloadAssets releases exactly what
        /// this menu loaded.
        /// </summary>
        private List<int> assetLoadIds = new List<int>();

        /// <summary>
        /// Starts at -1 so the first UpdateScore call writes the label even when the score is 0.
        /// </summary>
        private int currentScore = -1;

        private void UnloadAssets()
        {
            // Releases every recorded load and then clears the list, so a second call releases
            // nothing.
            for (int i = 0; i < assetLoadIds.Count; i++)
            {
                Core.AssetManager.AssetManager.Instance.UnloadAssets(assetLoadIds[i]);
            }
            assetLoadIds.Clear();
        }

        private void LoadAsset(string assetId)
        {
            // Loads synchronously, so the asset is ready for the Instantiate call that follows
            // each LoadAsset in Init.
            assetLoadIds.Add(Core.AssetManager.AssetManager.Instance.LoadAssetSync(assetId).AssetLoadProxy.LoadId);
        }

        public override void Init(Action onClosedCallback)
        {
            base.Init(onClosedCallback);

            // Releases loads from an earlier Init before loading again, so repeated Init calls
            // don't stack load ids.
            UnloadAssets();

            // Each panel is reparented with worldPositionStays false, so it takes its placement
            // from contentTarget instead of keeping its world position.
            LoadAsset(AssetIds[TASK_TAB]);
            TaskContent = Core.AssetManager.AssetManager.Instance.Instantiate<GameObject>(AssetIds[TASK_TAB]).GetComponent<TaskContentVH>();
            TaskContent.transform.SetParent(contentTarget, false);
            
            LoadAsset(AssetIds[STANDINGS_TAB]);
            ClanStandings = Core.AssetManager.AssetManager.Instance.Instantiate<GameObject>(AssetIds[STANDINGS_TAB]).GetComponent<ClanStandingsVH>();
            ClanStandings.transform.SetParent(contentTarget, false);

            LoadAsset(AssetIds[LEAGUE_TAB]);
            LeagueContent = Core.AssetManager.AssetManager.Instance.Instantiate<GameObject>(AssetIds[LEAGUE_TAB]).GetComponent<LeagueContentVH>();
            LeagueContent.transform.SetParent(contentTarget, false);

            LoadAsset(AssetIds[REWARD_TAB]);
            RewardContent = Core.AssetManager.AssetManager.Instance.Instantiate<GameObject>(AssetIds[REWARD_TAB]).GetComponent<CompetitionRewardsVH>();
            RewardContent.transform.SetParent(contentTarget, false);

            LoadAsset(AssetIds[LEADERBOARD_TAB]);
            ClanLeaderboard = Core.AssetManager.AssetManager.Instance.Instantiate<GameObject>(AssetIds[LEADERBOARD_TAB]).GetComponent<ClanLeaderboardVH>();
            ClanLeaderboard.transform.SetParent(contentTarget, false);

            LoadAsset(AssetIds[5]);
            this.Tooltip = Core.AssetManager.AssetManager.Instance.Instantiate<GameObject>(AssetIds[5]).GetComponent<CompetitionTooltip>();
            Tooltip.transform.SetParent(contentTarget, false);
            // The tooltip and the leaderboard popup start hidden.
            Tooltip.Hide();

            LoadAsset(AssetIds[7]);
            GlobalLeaderboard = Core.AssetManager.AssetManager.Instance.Instantiate<GameObject>(AssetIds[7]).GetComponent<GlobalLeaderboardVH>();
            GlobalLeaderboard.transform.SetParent(contentTarget, false);
            GlobalLeaderboard.Hide();
            
            // Null matches no panel, so every active panel transitions out and no tab content is
            // visible until a tab is chosen.
            SetActiveContent(null);

            // Controllers are initialised after all panels exist, so the panel properties are
            // already set when each controller receives this menu.
            foreach (var controller in uiControllers)
            {
                if (controller != null)
                {
                    controller.Init(this);
                }
            }
        }

        public override void Dispose()
        {
            base.Dispose();

            foreach (var controller in uiControllers)
            {
                if (controller != null)
                {
                    controller.Dispose();
                }
            }

            UnloadAssets();
        }

        public override void Show()
        {
            var cdm = CompetitionDataManager.Instance;

            // If data is neither loaded nor loading, Reset is called. The menu opens only if the
            // data then reports loaded; otherwise Show returns without showing or subscribing.
            if (!cdm.IsLoaded)
            {
                if (!cdm.IsLoading)
                {
                    cdm.Reset();
                }

                if (!cdm.IsLoaded) return;
            }

            base.Show();

            if (badgeRenderer != null)
            {
                badgeRenderer.ClanProxy = ClientClanManager.ClientClanProxy();
            }

            // Hide unsubscribes these same three events.
            Core.GlobalEventDispatcher.Subscribe("SOCIAL_TAB_CLICKED", this, true);
            Core.GlobalEventDispatcher.Subscribe("CLAN_COMP_COMPETITION_STARTED", this, true);
            Core.GlobalEventDispatcher.Subscribe("CLAN_COMP_COMPETITION_ENDED", this, true);

            // Defaults to the task tab. When client rewards are ready, GetTabForCompetitionEndFlow
            // picks the tab instead, e.g. STANDINGS_TAB (1) while league rewards are still
            // uncollected.
            var targetTab = 0;

            if (cdm.ClientRewardsReady)
            {
                targetTab = GetTabForCompetitionEndFlow();
            }

            tabContainer.Init(targetTab);
        }

        public override void Hide(bool immediate = false)
        {
            // The active controller is hidden but currentUIController is not cleared.
            if (currentUIController != null)
            {
                currentUIController.Hide();
            }

            base.Hide(immediate);

            if (Tooltip != null)
            {
                Tooltip.Hide();
            }

            if (GlobalLeaderboard != null)
            {
                GlobalLeaderboard.Hide();
            }

            Core.GlobalEventDispatcher.Unsubscribe("CLAN_COMP_COMPETITION_ENDED", this);
            Core.GlobalEventDispatcher.Unsubscribe("CLAN_COMP_COMPETITION_STARTED", this);
            Core.GlobalEventDispatcher.Unsubscribe("SOCIAL_TAB_CLICKED", this);

            // The tab container is disposed on every hide and set up again by tabContainer.Init in
            // Show.
            tabContainer.Dispose();
            // Broadcasts CLAN_COMP_COMPETITION_UPDATED with no data once the menu has closed.
            Core.GlobalEventDispatcher.DispatchEvent("CLAN_COMP_COMPETITION_UPDATED", null);
        }

        private void Update()
        {
            var cdm = CompetitionDataManager.Instance;

            // Nothing is refreshed while competition data is not loaded.
            if (cdm.IsLoaded)
            {
                UpdateScore(cdm.ClientClanScore);
                UpdateTimer();

                if (currentUIController != null)
                {
                    currentUIController.Update();
                }
            }
        }

        public void ShowComingSoon()
        {
            var actionParams = new InvalidActionParams()
            {
                Type = InvalidActionType.JoinClan,
                UIPosition = Vector3.zero,
                FloatingText = "Coming soon!",
            };
            // Floating text at the zero position, using the JoinClan invalid-action type.
            WorldUI.Instance.InvalidActionManager.ShowInvalidAction(actionParams);
        }

        public void ShowTabClickRejectedMessage(string message, int tabIndex)
        {
            // The rejection message appears at the tab's position from TabContainer.TabPosition.
            var actionParams = new InvalidActionParams()
            {
                Type = InvalidActionType.CompetitionTabClickRejected,
                UIPosition = TabContainer.TabPosition(tabIndex),
                FloatingText = message,
            };
            WorldUI.Instance.InvalidActionManager.ShowInvalidAction(actionParams);
        }

        private void UpdateTimer()
        {
            var cdm = CompetitionDataManager.Instance;

            // Counts down to the end time once the competition has started or the next start time
            // has passed; otherwise counts to the next start. E.g. not started with the next start
            // two hours away: the timer shows two hours.
            var time = cdm.CompetitionStarted || cdm.NextCompetitionStartTime <= DateTime.UtcNow ? cdm.CompetitionEndTime : cdm.NextCompetitionStartTime;
            // Tick difference from the current UTC time; zero or negative means the target time
            // has passed and the ended text is shown.
            var timerTimespan = new TimeSpan(time.Ticks - DateTime.UtcNow.Ticks);

            if (timerTimespan.Ticks > 0)
            {
                timerLabel.text = LocalizationUtils.Get("(countdown_timer_dynamic_2fig)", timerTimespan, null);
            }
            else
            {
                timerLabel.text = LocalizationUtils.Get(TIME_ENDED_LOC);
            }
        }

        private void UpdateScore(int newScore)
        {
            // Update calls this every frame, so the label is only rewritten when the score
            // changes.
            if (newScore == currentScore)
            {
                return;
            }

            currentScore = newScore;
            scoreLabel.text = newScore.ToString();
        }

        private void UpdateUIController()
        {
            // Tab indices outside uiControllers, e.g. -1, or 5 with five controllers, are logged
            // and leave the current controller untouched.
            if (this.tabContainer.CurrentTab < 0 || this.tabContainer.CurrentTab >= this.uiControllers.Length)
            {
                logger.Error("No UIController for Tab {0}", this.tabContainer.CurrentTab);
                return;
            }

            var newController = this.uiControllers[this.tabContainer.CurrentTab];

            // The previous controller is hidden even when the new one is null, which leaves no
            // controller active and currentUIController null.
            if (this.currentUIController != null)
            {
                this.currentUIController.Hide();
            }

            this.currentUIController = newController;

            if (this.currentUIController == null)
            {
                logger.Error("No UIController for Tab {0}", this.tabContainer.CurrentTab);
                return;
            }

            this.currentUIController.Show();
        }

        public void SetActiveContent(GameObject targetContent)
        {
            // Each of the five tab panels is checked separately. The target transitions in, and
            // any other active panel transitions out and is deactivated when its transition
            // completes. Tooltip and GlobalLeaderboard are not touched.
            if(targetContent == TaskContent.gameObject)
            {
                TaskContent.menuTransition.TransitionIn(null);
            }
            else if(TaskContent.gameObject.activeSelf)
            {
                TaskContent.menuTransition.TransitionOut(()=> { TaskContent.gameObject.SetActive(false); });
            }
            if (targetContent == ClanStandings.gameObject)
            {
                ClanStandings.menuTransition.TransitionIn(null);
            }
            else if(ClanStandings.gameObject.activeSelf)
            {
                ClanStandings.menuTransition.TransitionOut(()=> { ClanStandings.gameObject.SetActive(false); });
            }
            if(targetContent == LeagueContent.gameObject)
            {
                LeagueContent.menuTransition.TransitionIn(null);
            }
            else if(LeagueContent.gameObject.activeSelf)
            {
                LeagueContent.menuTransition.TransitionOut(()=> { LeagueContent.gameObject.SetActive(false); });
            }
            if(targetContent == RewardContent.gameObject)
            {
                RewardContent.menuTransition.TransitionIn(null);
            }
            else if(RewardContent.gameObject.activeSelf)
            {
                RewardContent.menuTransition.TransitionOut(()=> { RewardContent.gameObject.SetActive(false); });
            }
            if (targetContent == ClanLeaderboard.gameObject)
            {
                ClanLeaderboard.menuTransition.TransitionIn(null);
            }
            else if (ClanLeaderboard.gameObject.activeSelf)
            {
                ClanLeaderboard.menuTransition.TransitionOut(()=>
                {
                    ClanLeaderboard.gameObject.SetActive(false);
                });
            }
        }

        public int GetTabForCompetitionEndFlow()
        {
            var cdm = CompetitionDataManager.Instance;

            // Returns STANDINGS_TAB until the client's league rewards are collected, then
            // REWARD_TAB.
            if (!cdm.State.CollectedLeagueRewards)
            {
                return STANDINGS_TAB;
            }

            return REWARD_TAB;
        }
        
        // For Core.IEventHandler
        public void HandleEvent(string eventType, object eventData)
        {
            switch (eventType)
            {
                // The active controller handles the click first. If HandlesTabClick returns true,
                // the container switches only when the targetTab it wrote differs from the current
                // tab. With no controller, or when it declines, UpdateUIController shows the
                // controller for the now-current tab.
                case "SOCIAL_TAB_CLICKED":
                {
                    var currentTab = tabContainer.CurrentTab;
                    // Passed by ref so HandlesTabClick can write the tab it wants.
                    var targetTab = -1;

                    if (currentUIController != null && currentUIController.HandlesTabClick(currentTab, ref targetTab))
                    {
                        if (tabContainer.CurrentTab != targetTab)
                        {
                            tabContainer.SelectTab(targetTab, false);
                        }
                    }
                    else
                    {
                        UpdateUIController();
                    }
                }
                break;

                // A competition start triggers no action here.
                case "CLAN_COMP_COMPETITION_STARTED":
                    break;

                case "CLAN_COMP_COMPETITION_ENDED":
                    // When a competition ends, the menu moves to the standings or rewards tab,
                    // passing true to SelectTab where the tab-click path passes false.
                    TabContainer.SelectTab(GetTabForCompetitionEndFlow(), true);
                    break;
            }
        }
    }
}
