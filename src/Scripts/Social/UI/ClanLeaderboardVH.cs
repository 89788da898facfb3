/*
 * Lists clan leaderboard rows by cloning a hidden entry template under a UILayout and pooling the
 * clones. New rows are created only when the list grows past the pool, surplus rows are hidden,
 * and the layout is repositioned after every update.
 */
using System.Collections.Generic;

using UnityEngine;

using Talrora.Social.Competitions;
using Talrora.UI;

namespace Talrora.Social
{
	public class ClanLeaderboardVH : MonoBehaviour
	{
		public const string ASSET_ID = "SocialCompetition_MyClubsPanel";

		[SerializeField]
		public MenuTransition menuTransition;

		[SerializeField]
		private UIScrollView scrollView;

		[SerializeField]
		private UILayout layout;

		[SerializeField]
		private ClanLeaderboardEntry entryTemplate;

		private List<ClanLeaderboardEntry> entires = new List<ClanLeaderboardEntry>();

		void OnDestroy()
		{
			entires.Clear();
		}

		public void UpdateView(List<LeaderboardEntryVO> entryVOs, LeagueDef league)
		{
			if (entryTemplate.gameObject.activeSelf)
			{
				entryTemplate.gameObject.SetActive(false);
			}

			for (int i = 0; i < entryVOs.Count; i++)
			{
				if (i >= entires.Count)
				{
					GameObject entryGO = Instantiate(entryTemplate.gameObject);
					entryGO.transform.SetParent(layout.transform, false);
					entires.Add(entryGO.GetComponent<ClanLeaderboardEntry>());
				}

				entires[i].UpdateView(entryVOs[i], league.TaskCount);
			}

			for (int i = entryVOs.Count; i < entires.Count; i++)
			{
				// Extra rows are hidden, not destroyed, so a longer list on a later call reuses
				// them.
				entires[i].UpdateView(null, -1);
			}

			layout.Reposition();
		}
	}
}
