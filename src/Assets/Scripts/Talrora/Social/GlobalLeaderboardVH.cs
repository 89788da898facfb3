/*
 * Shows a popup of top clans from a Leaderboard. GlobalLeaderboardVH registers its UIPanel with
 * PanelManager when it goes from hidden to shown. It keeps a pool of GlobalLeaderboardEntry rows
 * cloned from a hidden template and fills NUM_ENTRIES rows on each Show. A row hides itself when
 * it has no entry or its clan has no data, and its view action broadcasts the clan id it last
 * displayed.
 */
using Talrora.GameStates.World;
using Talrora.Managers;
using Talrora.Social.Clans;
using Talrora.Social.Competitions;
using Talrora.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Talrora.Social
{
    public class GlobalLeaderboardEntry : MonoBehaviour
    {
        [SerializeField]
        private TMPro.TextMeshPro nameLabel;

        [SerializeField]
        private TMPro.TextMeshPro rankLabel;

        [SerializeField]
        private TMPro.TextMeshPro scoreLabel;

        [SerializeField]
        private ClanBadgeRenderer badgeRenderer;

        /// <summary>
        /// Cleared on every UpdateView and set only for a displayed clan, so OnView sends null for
        /// a hidden row.
        /// </summary>
        private string clanId = null;

        public void UpdateView(int rankIndex, Leaderboard.Entry entry)
        {
            clanId = null;

            if (entry != null)
            {
                var clanProxy = ClientClanManager.GetClanProxy(entry.ClanId);

                gameObject.SetActive(true);
                // A row whose clan proxy has no Clan data is hidden instead of showing blank text.
                if (clanProxy.Clan != null)
                {
                    clanId = entry.ClanId;
                    nameLabel.text = clanProxy.Clan.displayName;
                    // Ranks are 1-based: index 0 shows as 1.
                    rankLabel.text = (rankIndex + 1).ToString();
                    scoreLabel.text = entry.Points.Points.ToString();
                    badgeRenderer.ClanProxy = clanProxy;
                }
                else
                {
                    gameObject.SetActive(false);
                }
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        public void OnView()
        {
            Core.GlobalEventDispatcher.DispatchEvent("CLAN_COMP_LEADERBOARD_VIEW_PRESSED", clanId);
        }
    }


    public class GlobalLeaderboardVH : MonoBehaviour
    {
        public const string ASSET_ID = "SocialCompetition_GlobalLeaderboardPopup";

        public const int NUM_ENTRIES = 10;

        [SerializeField]
        private UIScrollView scrollView;

        [SerializeField]
        private UILayout layout;

        [SerializeField]
        private GlobalLeaderboardEntry entryTemplate;

        /// <summary>
        /// Rows are reused across Show calls; clones are added only while the pool is shorter than
        /// NUM_ENTRIES.
        /// </summary>
        private List<GlobalLeaderboardEntry> entries = new List<GlobalLeaderboardEntry>();

        private void OnDestroy()
        {
            entries.Clear();
        }

        public void Show(Leaderboard leaderboard)
        {
            // The panel is added only when going from inactive to active, so repeated Show calls
            // while open don't add it again. Hide removes it.
            if (!gameObject.activeSelf)
            {
                PanelManager.AddPanel(GetComponent<UIPanel>(), false, true);
                gameObject.SetActive(true);
            }

            // The template stays hidden; only the clones show data.
            entryTemplate.gameObject.SetActive(false);

            for (var c = 0; c < NUM_ENTRIES; ++c)
            {
                if (c >= entries.Count)
                {
                    var clone = Instantiate(entryTemplate).GetComponent<GlobalLeaderboardEntry>();
                    clone.transform.SetParent(entryTemplate.transform.parent, false);
                    entries.Add(clone);
                }

                // E.g. with 4 leaderboard entries, rows 0 to 3 show ranks 1 to 4, and rows 4 to 9
                // receive null and hide.
                entries[c].UpdateView(c, c < leaderboard.Entries.Length ? leaderboard.Entries[c] : null);
            }
            
        }

        public void Hide()
        {
            if (gameObject.activeSelf)
            {
                PanelManager.RemovePanel(GetComponent<UIPanel>());
                gameObject.SetActive(false);
            }
        }

        public void OnDismiss()
        {
            Hide();
        }
    }
}
