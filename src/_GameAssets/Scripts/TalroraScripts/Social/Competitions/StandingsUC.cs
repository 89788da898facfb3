/*
 * Runs the standings tab of the clan competition screen. UpdateView draws the clan standings for
 * the client's league and, once league rewards are ready to collect, either shows the competition
 * result panel or asks the data manager to finalize the competition and redraws when that returns.
 * The result panel is loaded and instantiated on demand, registered with PanelManager and parented
 * under the standings view; Hide removes and destroys it, Dispose releases the asset load.
 * Pressing dismiss claims the league rewards and moves to the tab competitionVH picks for the end
 * flow.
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
    public class StandingsUC : IEventHandler, ICompetitionUC
    {
        private CompetitionVH competitionVH;
        private ClanStandingsVH standingsVH;

        private CompetitionCompleteVH compCompleteVH;
        /// <summary>
        /// Load handle from the result panel's synchronous load, kept so Dispose can unload that
        /// asset.
        /// </summary>
        Core.AssetManager.AssetLoadProxy compCompleteAssetLoadProxy;

        public StandingsUC()
        {

        }

        public void Init(CompetitionVH competitionVH)
        {
            this.competitionVH = competitionVH;
            this.standingsVH = competitionVH.ClanStandings;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            competitionVH = null;

            if( compCompleteAssetLoadProxy != null )
            {
                AssetManager.Instance.UnloadAssets(compCompleteAssetLoadProxy.LoadId);
                compCompleteAssetLoadProxy = null;
            }
        }

        #region ICompetitionUC members
        public void Show()
        {
            this.competitionVH.SetActiveContent(this.standingsVH.gameObject);

            GlobalEventDispatcher.Subscribe(GlobalEvents.CLAN_COMP_LEAGUE_RESULT_DIMISS_PRESSED, this, true);
            GlobalEventDispatcher.Subscribe(GlobalEvents.CLAN_COMP_LEAGUE_BONUS_CLAIM_PRESSED, this, true);

            UpdateView();
        }

        public void Hide()
        {
            standingsVH.Hide();
            this.competitionVH.SetActiveContent(null);

            GlobalEventDispatcher.Unsubscribe(GlobalEvents.CLAN_COMP_LEAGUE_RESULT_DIMISS_PRESSED, this);
            GlobalEventDispatcher.Unsubscribe(GlobalEvents.CLAN_COMP_LEAGUE_BONUS_CLAIM_PRESSED, this);

            if( compCompleteVH != null )
            {
                // The panel leaves PanelManager before it is destroyed. Unity's equality treats a
                // destroyed component as null, so the next UpdateView's check builds a fresh
                // panel.
                PanelManager.RemovePanel(compCompleteVH.GetComponent<UIPanel>());

                GameObject.DestroyImmediate(compCompleteVH.gameObject);
            }
        }

        public void Update()
        {

        }

        public void UpdateView()
        {
            var data = CompetitionDataManager.Instance;
            standingsVH.UpdateView(ClanDataManager.LeagueDefs[data.ClientLeagueId], data.ClanStandings);

            // Nothing beyond the standings is shown until rewards are ready to collect.
            if( data.ReadyToCollectLeagueRewards )
            {
                // A stored finalization result can be shown at once; otherwise FinalizeCompetition
                // runs first and its callback re-enters UpdateView to check again.
                if( data.CurrentCompetitionInstanceClanData.FinalizationResult != null )
                {
                    if( compCompleteVH == null )
                    {
                        compCompleteAssetLoadProxy = AssetManager.Instance.LoadAssetSync("SocialCompetition_FundraiserComplete").AssetLoadProxy;
                        var compCompleteGO = AssetManager.Instance.Instantiate<GameObject>("SocialCompetition_FundraiserComplete");
                        // worldPositionStays is false, so the panel keeps its prefab layout
                        // relative to the standings view.
                        compCompleteGO.transform.SetParent(this.standingsVH.transform, false);
                        PanelManager.AddPanel(compCompleteGO.GetComponent<UIPanel>(), false, true, string.Empty, false);

                        compCompleteVH = compCompleteGO.GetComponent<CompetitionCompleteVH>();
                    }

                    // Later redraws reuse the existing panel; the league movement is shown along
                    // with whether the first checkpoint was reached.
                    compCompleteVH.ShowLeagueMovement(data.CurrentCompetitionInstanceClanData.FinalizationResult, data.HasReachedFirstCheckpoint);
                }
                else
                {
                    data.FinalizeCompetition(() => { UpdateView(); });
                }
            }
        }

        public bool HandlesTabClick(int tabIndex, ref int targetTab)
        {
            // While rewards wait to be collected, any click passed here is redirected to tab 1 and
            // reported as handled.
            if( CompetitionDataManager.Instance.ReadyToCollectLeagueRewards )
            {
                targetTab = 1;
                return true;
            }

            return false;
        }
        #endregion

        #region IEventHandler implementation

        public void HandleEvent(string eventType, object eventData)
        {
            switch (eventType)
            {
                case GlobalEvents.CLAN_COMP_LEAGUE_BONUS_CLAIM_PRESSED:
                {
                    // Ignored when no result panel exists.
                    if( compCompleteVH != null )
                    {
                        compCompleteVH.ShowBonusRewards(CompetitionDataManager.Instance.LeagueLootEntries);
                    }
                    break;
                }
                case GlobalEvents.CLAN_COMP_LEAGUE_RESULT_DIMISS_PRESSED:
                {
                    var data = CompetitionDataManager.Instance;

                    // Rewards are claimed before switching to the end-flow tab.
                    data.ClaimLeagueRewards();
                    competitionVH.TabContainer.SelectTab( competitionVH.GetTabForCompetitionEndFlow(), true );
                    break;
                }
            }
        }

        #endregion
    }
}
