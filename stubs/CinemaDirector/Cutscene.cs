// Stand-in for CinemaDirector (Cutscene, CutsceneHandler, CutsceneEventArgs): a cutscene is a MonoBehaviour
// that plays the timeline items under it over the frame loop: Update advances its running time, events fire when
// their time passes, actions are triggered, updated and ended; at Duration the cutscene stops (or loops).
// Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CinemaDirector
{
	public delegate void CutsceneHandler(object sender, CutsceneEventArgs e);

	public class CutsceneEventArgs : EventArgs
	{
	}

	public class Cutscene : MonoBehaviour
	{
		public enum CutsceneState
		{
			Inactive,
			Playing,
			Paused,
			Scrubbing
		}

		[SerializeField] private float duration = 30f;
		[SerializeField] private float playbackSpeed = 1f;
		[SerializeField] private bool isLooping;

		private CutsceneState state = CutsceneState.Inactive;
		private float runningTime;
		private List<TimelineItem> items;
		private readonly HashSet<TimelineItem> triggered = new HashSet<TimelineItem>();
		private readonly HashSet<TimelineItem> ended = new HashSet<TimelineItem>();
		private readonly List<Helpers.RevertInfo> revertInfos = new List<Helpers.RevertInfo>();

		public event CutsceneHandler CutsceneStarted;
		public event CutsceneHandler CutsceneFinished;

		public float Duration
		{
			get { return duration; }
			set { duration = Mathf.Max(0f, value); }
		}

		public bool IsLooping
		{
			get { return isLooping; }
			set { isLooping = value; }
		}

		public CutsceneState State
		{
			get { return state; }
		}

		/// <summary>Starts the cutscene from its running time, or resumes it when paused.</summary>
		public void Play()
		{
			if (state == CutsceneState.Playing)
			{
				return;
			}
			bool fresh = state != CutsceneState.Paused;
			if (fresh)
			{
				Prepare();
			}
			state = CutsceneState.Playing;
			if (fresh && CutsceneStarted != null)
			{
				CutsceneStarted(this, new CutsceneEventArgs());
			}
		}

		public void Pause()
		{
			if (state == CutsceneState.Playing || state == CutsceneState.Scrubbing)
			{
				state = CutsceneState.Paused;
			}
		}

		/// <summary>Stops the cutscene, ends the running actions, rewinds and raises CutsceneFinished.</summary>
		public void Stop()
		{
			if (items != null)
			{
				foreach (CinemaActorAction action in items.OfType<CinemaActorAction>())
				{
					if (triggered.Contains(action) && !ended.Contains(action))
					{
						foreach (GameObject actor in ActorsOf(action))
						{
							action.End(actor);
						}
					}
				}
			}
			state = CutsceneState.Inactive;
			runningTime = 0f;
			triggered.Clear();
			ended.Clear();
			foreach (Helpers.RevertInfo info in revertInfos)
			{
				info.Revert();
			}
			revertInfos.Clear();
			if (CutsceneFinished != null)
			{
				CutsceneFinished(this, new CutsceneEventArgs());
			}
		}

		/// <summary>Jumps to the end: every item fires, then the cutscene stops.</summary>
		public void Skip()
		{
			if (state == CutsceneState.Inactive)
			{
				Prepare();
			}
			Advance(duration, duration - runningTime);
			Stop();
		}

		/// <summary>Moves the playhead to the given time, firing the items it passes.</summary>
		public void ScrubToTime(float newTime)
		{
			if (state == CutsceneState.Inactive)
			{
				Prepare();
				state = CutsceneState.Scrubbing;
			}
			float time = Mathf.Clamp(newTime, 0f, duration);
			Advance(time, time - runningTime);
		}

		protected virtual void Update()
		{
			if (state != CutsceneState.Playing)
			{
				return;
			}
			float time = runningTime + Time.deltaTime * playbackSpeed;
			if (time < duration)
			{
				Advance(time, Time.deltaTime * playbackSpeed);
				return;
			}
			Advance(duration, duration - runningTime);
			if (isLooping)
			{
				runningTime = 0f;
				triggered.Clear();
				ended.Clear();
			}
			else
			{
				Stop();
			}
		}

		private void Prepare()
		{
			items = GetComponentsInChildren<TimelineItem>(true).OrderBy(i => i.Firetime).ToList();
			if (runningTime <= 0f)
			{
				triggered.Clear();
				ended.Clear();
			}
			revertInfos.Clear();
			foreach (Helpers.IRevertable revertable in items.OfType<Helpers.IRevertable>())
			{
				if (revertable.RuntimeRevertMode == Helpers.RevertMode.Revert)
				{
					revertInfos.AddRange(revertable.CacheState());
				}
			}
		}

		private void Advance(float time, float deltaTime)
		{
			runningTime = time;
			foreach (TimelineItem item in items)
			{
				if (time < item.Firetime || ended.Contains(item))
				{
					continue;
				}
				CinemaActorEvent actorEvent = item as CinemaActorEvent;
				if (actorEvent != null)
				{
					ended.Add(item);
					foreach (GameObject actor in ActorsOf(item))
					{
						actorEvent.Trigger(actor);
					}
					continue;
				}
				CinemaActorAction action = item as CinemaActorAction;
				if (action == null)
				{
					continue;
				}
				bool first = triggered.Add(item);
				bool finished = time >= action.EndTime;
				foreach (GameObject actor in ActorsOf(item))
				{
					if (first)
					{
						action.Trigger(actor);
					}
					if (action.Duration > 0f)
					{
						action.UpdateTime(actor, Mathf.Min(time - action.Firetime, action.Duration), deltaTime);
					}
					if (finished)
					{
						action.End(actor);
					}
				}
				if (finished)
				{
					ended.Add(item);
				}
			}
		}

		private static IEnumerable<GameObject> ActorsOf(TimelineItem item)
		{
			ActorTrackGroup group = item.GetComponentInParent<ActorTrackGroup>();
			if (group == null || group.Actor == null)
			{
				return new GameObject[0];
			}
			return new[] { group.Actor.gameObject };
		}
	}
}
