/*
 * Shows one clan leaderboard row: the player's contact, their score, and how many tasks they
 * started out of maxTasks, filled into a localized template.
 */
using System.Collections.Generic;

using UnityEngine;

using TMPro;

using Talrora.Social.UI;
using Talrora.Utils;
using Talrora.Social.Competitions;

namespace Talrora.Social
{
	public class ClanLeaderboardEntry : MonoBehaviour
	{
		[SerializeField]
		private ContactRenderer contactRenderer;
		[SerializeField]
		private TextMeshPro taskLabel;
		[SerializeField]
		private TextMeshPro scoreLabel;

		public void UpdateView(LeaderboardEntryVO vo, int maxTasks)
		{
			// A null VO hides the row instead of clearing it. ClanLeaderboardVH relies on this to
			// park pooled rows past the end of its list.
			if (vo == null)
			{
				gameObject.SetActive(false);
				return;
			}

			gameObject.SetActive(true);
			contactRenderer.Contact = vo.playerContact;
			scoreLabel.text = vo.playerScore.ToString();
			taskLabel.text = LocalizationUtils.Get("clan-comp-tasks-started-n-of-m", new Dictionary<string, string>
			{
				{ "{NUMERATOR}", vo.taskStarted.ToString() },
				{ "{DENOMINATOR}", maxTasks.ToString() }
			});
		}
	}
}
