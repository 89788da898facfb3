/*
 * Draws one clan's lane in the competition standings: a progress anchor (the rider) placed at
 * startAnchorX plus ten pixels per point, a rank badge, a score label, and reward and checkpoint
 * markers. Init must run once before any update, because it records the anchor's starting x that
 * every later position is measured from. UpdateView resets the lane to the previous score.
 * UpdateCheckpoints lays out markers inside the background's bounds. Play tweens the anchor from
 * the previous score to the current one and then stops the rider animation and particles.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

using Talrora.Social.Competitions;
using Talrora.Utils;
using Talrora.UI.State;
using Talrora.Social.Clans;

namespace Talrora.Social
{
	public class ClanProgressVH : MonoBehaviour
	{
		private const int MIN_SIZE = 1000;
		private const int PIXEL_PER_POINT = 10;
		private const int PIXELS_AFTER_LEADER = 1000;

		private const int MAX_CHECKPOINTS = 50;

		private const string MY_GUILD = "MyGuild";
		private const string OTHER_GUILD = "OtherGuild";
		private const string FIRST_PLACE = "FirstPlace";
		private const string SECOND_PLACE = "SecondPlace";
		private const string THIRD_PLACE = "ThirdPlace";
		private const string TEXT_RANK = "TextRank";

		private const string RIDER_ANIM = "UI_GuildComp_RiderGo";

		[SerializeField]
		private UIScrollView scrollView;

		[SerializeField]
		private UIWidget backgroundContainer;

		[SerializeField]
		private UIStateController clanMembershipUC;

		[SerializeField]
		private ClanBadgeRenderer badgeRenderer;

		[SerializeField]
		private Transform startMarker;

		[Header("Rank")]
		[SerializeField]
		private UIStateController rankUC;

		[SerializeField]
		private TextMeshPro rankLabel;

		[SerializeField]
		[Header("Progress")]
		private Transform progressAnchor;

		[SerializeField]
		private TextMeshPro scoreLabel;

		[SerializeField]
		private Animation riderAnimator;			

		[SerializeField]
		private GameObject movementParticles;

		[Header("Layout values")]
		[SerializeField]
		private int checkpointInterval = 150;			// When the background pixels should repeat between reward icons

		[SerializeField]
		private float bikeTweenTime = 1.75f;              // Amount of time for Bike to travel

		/// <summary>
		/// Anchor x captured by Init. Every score position is an offset from it, so it must be read
		/// before UpdateScore first moves the anchor.
		/// </summary>
		private float startAnchorX;

		/// <summary>
		/// Pooled markers kept between updates. They are parented under startMarker, so their local
		/// positions share the space of the bounds computed from it.
		/// </summary>
		private List<StandingsCheckpointVH> milestones = new List<StandingsCheckpointVH>();
		private List<GameObject> rewardIcons = new List<GameObject>();

		public ClanStandingsVO VO { get; private set; }
		public UIScrollView ScrollView
		{
			get
			{
				return scrollView;
			}
		}

		public Transform ProgressAnchor
		{
			get
			{
				return progressAnchor;
			}
		}

		public void Init()
		{
			startAnchorX = progressAnchor.localPosition.x;

			movementParticles.SetActive(false);
		}

		void OnDestroy()
		{
			milestones.Clear();
			rewardIcons.Clear();
		}

		public void UpdateView(ClanStandingsVO newVO, int leaderScore)
		{
			this.VO = newVO;

			// A null VO hides the lane and cancels any running tween, so nothing keeps moving
			// while the lane is hidden.
			if (VO == null)
			{
				Stop();
				gameObject.SetActive(false);
				return;
			}

			gameObject.SetActive(true);

			movementParticles.SetActive(false);

			clanMembershipUC.ChangeState(VO.isClientClan ? MY_GUILD : OTHER_GUILD);
			badgeRenderer.ClanProxy = ClientClanManager.GetClanProxy(newVO.clanId);

			switch (VO.rank)
			{
				case 1:
					rankUC.ChangeState(FIRST_PLACE);
					break;
				case 2:
					rankUC.ChangeState(SECOND_PLACE);
					break;
				case 3:
					rankUC.ChangeState(THIRD_PLACE);
					break;
				// Ranks 1 to 3 use dedicated states; any other rank value, including 0 or a
				// negative one, is shown as text.
				default:
					rankUC.ChangeState(TEXT_RANK);
					rankLabel.text = VO.rank.ToString();
					break;
			}

			// The lane starts at the previous score; Play later animates it forward to the current
			// one.
			UpdateScore(newVO.previousScore);

			// Background width covers the start offset, the leader's score in pixels and one panel
			// width. For example, startAnchorX -200, a leader at 50 points and a 600-wide panel
			// give 200 + 500 + 600 = 1300.
			backgroundContainer.width = (int)Mathf.Abs(startAnchorX) + (leaderScore * PIXEL_PER_POINT) + (int)scrollView.panel.width;
		}

		public void UpdateCheckpoints(int[] checkpoints, int leaderScore, StandingsCheckpointVH milestoneTemplate, GameObject rewardTemplate)
		{
			Bounds groupBounds = backgroundContainer.CalculateBounds(startMarker.transform);

			// This sets reward icons as the scrollview clips over them
			for (int i = 0; i < checkpoints.Length; i++)
			{
				if (i >= rewardIcons.Count)
				{
					GameObject rewardVH = (GameObject)GameObject.Instantiate(rewardTemplate, startMarker.transform, false);
					rewardIcons.Add(rewardVH);
				}

				Vector3 rewardPos = rewardIcons[i].transform.localPosition;
				// A checkpoint score of 40 puts its icon at x = 400, and the icon is shown only if
				// that point lies inside the background bounds.
				rewardPos.x = checkpoints[i] * PIXEL_PER_POINT;
				rewardIcons[i].transform.localPosition = rewardPos;

				rewardIcons[i].SetActive(groupBounds.Contains(rewardIcons[i].transform.localPosition));
			}

			for (int i = checkpoints.Length; i < rewardIcons.Count; i++)
			{
				rewardIcons[i].SetActive(false);
			}

			// This adds checkpoints along the background until it reaches the end of it
			int checkpointIndex = 0;
			// Milestones are placed at every checkpointInterval points until one falls outside the
			// background; that one is left hidden and ends the loop. The loop runs only while
			// fewer than MAX_CHECKPOINTS milestones exist.
			while (milestones.Count < MAX_CHECKPOINTS)
			{
				StandingsCheckpointVH checkpoint;

				if (checkpointIndex >= milestones.Count)
				{
					checkpoint = Instantiate(milestoneTemplate);
					checkpoint.transform.SetParent(startMarker.transform, false);
					milestones.Add(checkpoint);
				}
				else
				{
					checkpoint = milestones[checkpointIndex];
				}

				// With the default interval of 150, the third milestone (index 2) receives 450.
				checkpoint.UpdateView((checkpointIndex + 1) * checkpointInterval, PIXEL_PER_POINT);

				checkpoint.gameObject.SetActive(groupBounds.Contains(checkpoint.transform.localPosition));
				if (!checkpoint.gameObject.activeSelf)
				{
					break;
				}

				checkpointIndex++;
			}
		}		

		public void Play(Action onUpdate = null)
		{
			movementParticles.SetActive(false);

			if (VO.previousScore != VO.currentScore)
			{
				if (riderAnimator.GetClip(RIDER_ANIM) != null)
				{
					riderAnimator.Play(RIDER_ANIM);
				}
				movementParticles.SetActive(true);

				// The tween value is a fractional score. Each step moves the anchor, updates the
				// label and calls onUpdate, and completion runs Stop.
				LeanTween.value(gameObject, VO.previousScore, VO.currentScore, bikeTweenTime).setOnUpdate(delegate (float x)
				{
					UpdateScore(x);
					if (onUpdate != null)
					{
						onUpdate();
					}
				}).setEase(LeanTweenType.easeOutSine).setOnComplete(delegate ()
				{
					Stop();
				});
				// previousScore is advanced as soon as the tween starts, so calling Play again
				// without a new score does nothing.
				VO.previousScore = VO.currentScore;
			}
		}

		private void Stop()
		{
			LeanTween.cancel(gameObject);
			riderAnimator.Stop();

			movementParticles.SetActive(false);
		}

		private void UpdateScore(float score)
		{
			Vector3 localPosition = progressAnchor.localPosition;

			localPosition.x = startAnchorX + (score * PIXEL_PER_POINT);
			progressAnchor.localPosition = localPosition;

			// The label truncates, so 37.8 shows 37, while the position uses the full fraction.
			scoreLabel.text = ((int)score).ToString();
		}
	}
}
