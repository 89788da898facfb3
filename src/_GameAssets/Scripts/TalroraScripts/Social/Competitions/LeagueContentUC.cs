/*
 * Runs the league tab of the clan competition screen. Show subscribes to three events, activates
 * the league content and draws it from all league definitions plus the client clan's league id;
 * Hide removes the subscriptions and destroys any clan info hub it opened. HandleEvent fetches the
 * global leaderboard, shows league tooltips and opens a chosen clan's info hub. While that hub is
 * open, competitionVH is unsubscribed from SOCIAL_TAB_CLICKED; OnClanInfoHidden restores that
 * subscription, both as the hub's hide callback and from Hide.
 */
#region Using Directives
using System;

using UnityEngine;

using Core;
using Core.AssetManager;
using Talrora.Characters;
using Talrora.DataModel;
using Talrora.Events;
using Talrora.GameStates;
using Talrora.Managers;
using Talrora.Social;
using Talrora.Social.Competitions;
using Talrora.UI;
using Talrora.UI.Popup;
using Talrora.Utils;
#endregion

namespace Talrora.Social
{
    public class LeagueContentUC : IEventHandler, ICompetitionUC
    {
        private CompetitionVH            competitionVH;
        private LeagueContentVH          leagueVH;
        /// <summary>
        /// Clan info hub built on the first clan view press and reused until Hide destroys it.
        /// </summary>
        private SocialHubVH              clanInfo;

        public LeagueContentUC()
        {
        }

        public void Init( CompetitionVH competitionVH )
        {
            this.competitionVH = competitionVH;
            this.leagueVH = competitionVH.LeagueContent;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            competitionVH = null;
        }

        #region ICompetitionUC members
        public void Show()
        {
            GlobalEventDispatcher.Subscribe(GlobalEvents.CLAN_COMP_OPEN_LEADERBOARD_PRESSED, this, true);
            GlobalEventDispatcher.Subscribe(GlobalEvents.CLAN_COMP_LEAGUE_INFO_PRESSED, this, true);
            GlobalEventDispatcher.Subscribe(GlobalEvents.CLAN_COMP_LEADERBOARD_VIEW_PRESSED, this, true);

            this.competitionVH.SetActiveContent(this.leagueVH.gameObject);

            UpdateView();
        }

        public void Hide()
        {
            // Restores the tab-click subscription first, then disposes and destroys the hub;
            // clearing the field makes the next clan view press build a new one.
            if( this.clanInfo != null )
            {
                OnClanInfoHidden();

                this.clanInfo.Dispose();
                GameObject.Destroy(this.clanInfo.gameObject);
                this.clanInfo = null;
            }

            GlobalEventDispatcher.Unsubscribe(GlobalEvents.CLAN_COMP_LEADERBOARD_VIEW_PRESSED, this);
            GlobalEventDispatcher.Unsubscribe(GlobalEvents.CLAN_COMP_LEAGUE_INFO_PRESSED, this);
            GlobalEventDispatcher.Unsubscribe(GlobalEvents.CLAN_COMP_OPEN_LEADERBOARD_PRESSED, this);

            this.competitionVH.SetActiveContent(null);
        }

        public void Update()
        {

        }

        public void UpdateView()
        {
            var data = CompetitionDataManager.Instance;
            this.leagueVH.UpdateView(ClanDataManager.LeagueDefs, data.ClientLeagueId);
        }

        public bool HandlesTabClick(int tabIndex, ref int targetTab)
        {
            // The league tab never redirects or consumes tab clicks.
            return false;
        }
        #endregion

        #region IEventHandler implementation

        public void HandleEvent(string eventType, object eventData)
        {
            switch (eventType)
            {
                case GlobalEvents.CLAN_COMP_OPEN_LEADERBOARD_PRESSED:
                {
                    var compData = CompetitionDataManager.Instance;
                    // The leaderboard arrives by callback; it is shown only if the league content
                    // is still active, so a reply arriving after a tab switch is dropped.
                    compData.GetGlobalLeaderboard( delegate(Leaderboard leaderboard)
                    {
                        if( leagueVH.gameObject.activeSelf )
                        {
                            this.competitionVH.GlobalLeaderboard.Show(leaderboard);
                        }
                    });

                    break;
                }

                case GlobalEvents.CLAN_COMP_LEAGUE_INFO_PRESSED:
                {
                    // eventData must be a LeagueInfoVH; its league id picks the definition and its
                    // tooltip position places the tooltip.
                    var leaguInfo = (LeagueInfoVH)eventData;
                    this.competitionVH.Tooltip.UpdateForLeagueInfo(ClanDataManager.LeagueDefs[leaguInfo.LeagueId], leaguInfo.ToolTipPosition);
                    break;
                }

                case GlobalEvents.CLAN_COMP_LEADERBOARD_VIEW_PRESSED:
                {
                    string clanId = (string)eventData;
                    // A null or empty clan id does nothing.
                    if( !string.IsNullOrEmpty( clanId ) )
                    {
                        // competitionVH stops handling social tab clicks while the clan info hub
                        // is open.
                        GlobalEventDispatcher.Unsubscribe(GlobalEvents.SOCIAL_TAB_CLICKED, this.competitionVH);

                        var containerProxy = new PropertyContainer();
                        containerProxy.Add("clanid", clanId);

                        if( this.clanInfo == null )
                        {
                            // The hub's asset is loaded synchronously before the hub is created
                            // under the overlay container.
                            AssetManager.Instance.LoadAssetSync(SocialHubVH.ASSET_ID);
                            this.clanInfo = SocialHubVH.CreateSocialHub (TalroraGameStateController.Instance.OverlayContainer);
                        }

                        // Opens the hub in its ClanInfo state for the chosen clan, with
                        // OnClanInfoHidden passed as the callback that restores tab handling.
                        this.clanInfo.Show (SocialHubVH.SocialHubStates.ClanInfo, 0, containerProxy, OnClanInfoHidden, null);
                    }
                    break;
                }
            }
        }

        private void OnClanInfoHidden()
        {
            GlobalEventDispatcher.Unsubscribe(GlobalEvents.SOCIAL_TAB_CLICKED, this.competitionVH);
            GlobalEventDispatcher.Subscribe(GlobalEvents.SOCIAL_TAB_CLICKED, this.competitionVH, true);
        }
        #endregion
    }
}
