/*
 * Chooses which top tab strip the social hub shows. It translates a hub state into a layout state
 * name, switches the layout state controller to that name, and maps the name to a tab container
 * whose default tab it selects and returns. States without a mapping, or with a container index
 * past the list, return null. Init and Dispose forward to every container in the list.
 */
using System.Collections.Generic;
using Talrora.UI.State;
using UnityEngine;

namespace Talrora.Social
{
    public class SocialHubTabCoordinator : MonoBehaviour
    {
        public const string FRIENDS_TABS = "FriendsTabs";
        public const string GUILDS_TABS = "GuildsTabs";
        public const string GUILD_INFO_TABS = "GuildInfoTabs";

        [SerializeField] private List<SocialHubTabContainer> topTabContainers;
        [SerializeField] private UIStateController tabLayoutUC;

        /// <summary>
        /// Make sure the UC state names here match with the HubStateToTabState dictionary
        /// </summary>
        private Dictionary<SocialHubVH.SocialHubStates, string> HubStateToTabState = new Dictionary<SocialHubVH.SocialHubStates, string>()
        {
            {SocialHubVH.SocialHubStates.Social, FRIENDS_TABS},
            {SocialHubVH.SocialHubStates.Clan, GUILDS_TABS},
            {SocialHubVH.SocialHubStates.ClanInfo, GUILD_INFO_TABS},
        };

        /// <summary>
        /// These indices point into topTabContainers, so the serialized list must be in the same
        /// order.
        /// </summary>
        private Dictionary<string, int> TabStateToTabContainer = new Dictionary<string, int>()
        {
            {FRIENDS_TABS, 0},
            {GUILDS_TABS, 1},
			{GUILD_INFO_TABS, 2},
        };

        #region Lifecycle
        public void Init()
        {
            foreach (SocialHubTabContainer tabContainer in topTabContainers)
            {
                tabContainer.Init();
            }
        }

        public void Dispose()
        {
            foreach (SocialHubTabContainer tabContainer in topTabContainers)
            {
                tabContainer.Dispose();
            }
        }
        #endregion

        public SocialHubTabContainer UpdateTabLayout(SocialHubVH.SocialHubStates hubState)
        {
            if (!HubStateToTabState.ContainsKey(hubState))
            {
                // An unmapped hub state leaves the current layout untouched.
                return null;
            }

            string uiTabState = HubStateToTabState[hubState];
            if (TabStateToTabContainer.ContainsKey(uiTabState))
            {
                // The layout state changes before the container index is checked, so the layout
                // can switch even when null is returned.
                tabLayoutUC.ChangeState(uiTabState);

                int tabContainerIndex = TabStateToTabContainer[uiTabState];
                if (tabContainerIndex < topTabContainers.Count)
                {
                    // SelectDefault selects tab 0 with notification, so the tab-clicked event is
                    // broadcast here too.
                    topTabContainers[tabContainerIndex].SelectDefault();
                    return topTabContainers[tabContainerIndex];
                }
            }
            return null;
        }
    }
}
