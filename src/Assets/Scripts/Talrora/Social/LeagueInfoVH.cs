/*
 * Shows one league's name, icon and whether it is the client's current league. For the current
 * league the state controller goes to On and the badge shows the client's clan; otherwise it goes
 * to Off and the badge is cleared. The info button broadcasts this view, so a listener can read
 * LeagueId and ToolTipPosition.
 */
using Talrora.Social;
using Talrora.Managers;
using Talrora.UI;
using Talrora.Utils;
using Talrora.UI.State;
using Talrora.UI.Tooltips;
using Talrora.Social.Competitions;
using Talrora.Social.Clans;
using UnityEngine;

namespace Talrora.Social
{
    public class LeagueInfoVH : MonoBehaviour
    {
        private const string ON = "On";
        private const string OFF = "Off";

        [SerializeField]
        private TMPro.TextMeshPro leagueNameLabel;

        [SerializeField]
        private UIAsyncTexture leagueIcon;

        [SerializeField]
        private UIStateController currentLeagueSC;

        [SerializeField]
        private ClanBadgeRenderer badgeRenderer;

        [SerializeField]
        private VelvoVikUIButton leagueInfoButton;

        /// <summary>
        /// Null until UpdateView runs.
        /// </summary>
        public string LeagueId { get; private set; }

        /// <summary>
        /// Position of the info button, for placing the league tooltip.
        /// </summary>
        public Vector3 ToolTipPosition => this.leagueInfoButton.transform.position;

        public void UpdateView(LeagueDef leagueDef, bool currentLeague)
        {
            LeagueId = leagueDef.LeagueId;
            leagueNameLabel.text = LocalizationUtils.Get(leagueDef.LeagueNameId);
            leagueIcon.SetTextureAssetId(leagueDef.LeagueIconId);

            if (currentLeague)
            {
                this.badgeRenderer.ClanProxy = ClientClanManager.ClientClanProxy();
                currentLeagueSC.ChangeState(ON);
            }
            else
            {
                currentLeagueSC.ChangeState(OFF);
                this.badgeRenderer.ClanProxy = null;
            }
        }

        public void OnMoreInfoPressed()
        {
            // Sends this view as the event data instead of the league id.
            Core.GlobalEventDispatcher.DispatchEvent("CLAN_COMP_LEAGUE_INFO_PRESSED", this);
        }
    }
}
