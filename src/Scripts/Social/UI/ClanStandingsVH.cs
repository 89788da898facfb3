/*
 * Lays out a competition standings panel: one progress row per clan, plus three section headers
 * slotted between the rows inside a vertical layout. UpdateView reuses pooled rows and headers,
 * creating more only when the list grows. It hands every row's horizontal scroll view to the
 * multi-drag view so they pan together. CenterOnClient then lines all of those scroll views up on
 * the client clan's progress anchor. It is called once directly and again from the client row's
 * Play callback.
 */
using System.Collections.Generic;

using UnityEngine;
using System.Linq;

using Talrora.Social.Competitions;
using Talrora.UI;
using Talrora.Utils;

namespace Talrora.Social
{
	public class ClanStandingsVH : MonoBehaviour
	{
		public const string ASSET_ID = "SocialCompetition_CompetitionPanel";

		/// <summary>
		/// The header count is fixed, so headers are instantiated once and only repositioned or
		/// toggled afterwards.
		/// </summary>
		private const int STANDING_HEADER_COUNT = 3;

		[SerializeField]
		public MenuTransition menuTransition;

		[Header("Layout")]
		[SerializeField]
		private MultiDragScrollView multiDrag;

		[SerializeField]
		private UIScrollView scrollView;

		[SerializeField]
		private UILayout layout;

		[Header("Templates")]
		[SerializeField]
		private StandingsHeaderVH headerTemplate;

		[SerializeField]
		private ClanProgressVH clanProgressTemplate;

		[SerializeField]
		private StandingsCheckpointVH checkpointTemplate;

		[SerializeField]
		private GameObject giftIconTemplate;

		/// <summary>
		/// Pools of instantiated views, kept across UpdateView calls and indexed in step with the
		/// standings list.
		/// </summary>
		private List<StandingsHeaderVH> headers = new List<StandingsHeaderVH>();
		private List<ClanProgressVH> progressVH = new List<ClanProgressVH>();

		/// <summary>
		/// Clears every pooled row with a null VO and a zero leader score, without destroying it.
		/// </summary>
		public void Hide()
		{
			foreach (ClanProgressVH x in progressVH)
			{
				x.UpdateView(null, 0);
			}
		}

		public void UpdateView(LeagueDef currentLeague, List<ClanStandingsVO> standingVOs)
		{
			// The templates sit in the scene only to be cloned, so they are switched off before
			// any copy is made.
			if (headerTemplate.gameObject.activeSelf)
			{
				headerTemplate.gameObject.SetActive(false);
			}
			if (clanProgressTemplate.gameObject.activeSelf)
			{
				clanProgressTemplate.gameObject.SetActive(false);
			}
			if (checkpointTemplate.gameObject.activeSelf)
			{
				checkpointTemplate.gameObject.SetActive(false);
			}

			if (giftIconTemplate.gameObject.activeSelf)
			{
				giftIconTemplate.gameObject.SetActive(false);
			}

			// Every row is scaled against the first entry's score, and an empty list falls back to
			// 0.
			int leaderScore = standingVOs.Count > 0 ? standingVOs[0].currentScore : 0;

			UIScrollView[] scrollViews = new UIScrollView[standingVOs.Count];
			for (int i = 0; i < standingVOs.Count; i++)
			{
				// Rows are created lazily, so the pool grows to the largest list seen. Init runs
				// only once per row, at creation.
				if (i >= progressVH.Count)
				{
					GameObject progressGO = GameObject.Instantiate(clanProgressTemplate.gameObject);
					progressGO.SetActive(true);
					progressGO.transform.SetParent(layout.transform, false);
					progressVH.Add(progressGO.GetComponent<ClanProgressVH>());

					progressVH[i].Init();
				}

				progressVH[i].UpdateView(standingVOs[i], leaderScore);
				// Only the client clan's row gets checkpoints and gift icons, and only its
				// animation recentres the view when it finishes.
				if (standingVOs[i].isClientClan)
				{
					progressVH[i].UpdateCheckpoints(standingVOs[i].checkpoints, leaderScore, checkpointTemplate, giftIconTemplate);
					progressVH[i].Play(delegate ()
					{
						CenterOnClient();
					});
				}
				else
				{
					progressVH[i].Play(null);
				}

				scrollViews[i] = progressVH[i].ScrollView;
			}

			// This array is rebuilt on every call, so CenterOnClient only ever pans the rows for
			// the current standings.
			multiDrag.HorizontalScrollViews = scrollViews;

			CenterOnClient();

			// Surplus rows from a longer earlier list are emptied and moved to the end, behind the
			// active rows.
			for (int i = standingVOs.Count; i < progressVH.Count; i++)
			{
				progressVH[i].UpdateView(null, 0);
				progressVH[i].transform.SetAsLastSibling();
			}

			if (headers.Count == 0)
			{
				for (int i = 0; i < STANDING_HEADER_COUNT; i++)
				{
					GameObject entryGO = GameObject.Instantiate(headerTemplate.gameObject);
					entryGO.SetActive(true);
					entryGO.transform.SetParent(layout.transform, false);
					headers.Add(entryGO.GetComponent<StandingsHeaderVH>());
					headers[i].Index = i;
				}
			}

			// Worked example with 8 standings: header 0 goes first, header 1 is shown at sibling
			// index 4, and header 2 is shown at index 7. With 3 or fewer standings, only header 0
			// stays visible.
			foreach (StandingsHeaderVH header in headers)
			{
				if (header.Index == 0)
				{
					header.transform.SetAsFirstSibling();
				}
				else if (header.Index == 1)
				{
					header.gameObject.SetActive(standingVOs.Count > 6);
					header.transform.SetSiblingIndex(4);                    // 4 because there are other headers
				}
				else
				{
					header.gameObject.SetActive(standingVOs.Count > 3);
					header.transform.SetSiblingIndex(standingVOs.Count - 1);  // because there is no header anymore at the end 
				}
			}

			layout.Reposition();
			scrollView.ResetPosition();
		}

		public void CenterOnClient()
		{
			// Matches on the row's VO rather than the pool index, so emptied rows with a null VO
			// are skipped.
			ClanProgressVH clientClan = progressVH.FirstOrDefault(x => x.VO != null && x.VO.isClientClan);
			Transform anchor = clientClan != null ? clientClan.ProgressAnchor : null;

			if (anchor != null)
			{
				UIScrollView clientScrollView = anchor.GetComponentInParent<UIScrollView>();
				if (clientScrollView == null)
				{
					return;
				}

				UIScrollViewUtils.CenterScrollViewOnItem(clientScrollView, anchor);

				Vector3 clientLocalPos = clientScrollView.transform.localPosition;
				// Shifts each other scroll view by the x difference only, so all rows share the
				// client's horizontal offset.
				foreach (UIScrollView horizontalScroll in multiDrag.HorizontalScrollViews)
				{
					if (horizontalScroll != clientScrollView)
					{
						Vector3 adjust = Vector3.zero;
						adjust.x = clientLocalPos.x - horizontalScroll.transform.localPosition.x;

						horizontalScroll.MoveRelative(adjust);
						horizontalScroll.RestrictWithinBounds(true);
					}
				}

				// These need to be called after since UIScrollView Bounds get caclulated after one update
				foreach (UIScrollView horizontalScroll in multiDrag.HorizontalScrollViews)
				{
					UIScrollViewUtils.CenterScrollViewOnItem(horizontalScroll, anchor);
				}
			}
		}
	}
}
