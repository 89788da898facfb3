/*
 * Moves an actor in a straight line over the item's duration, from where it stood at trigger time
 * to a fixed world position. At the end it places the actor exactly on TargetPosition. For
 * reverting, CacheState records each actor's world position.
 */
using System.Collections.Generic;
using CinemaDirector;
using UnityEngine;
using CinemaDirector.Helpers;

namespace Talrora.Cutscenes
{
	[CutsceneItem("Transform", "Move To Position", new CutsceneItemGenre[] { CutsceneItemGenre.ActorItem })]
	internal class MoveToPositionEvent : CinemaActorAction, IRevertable
	{
		public Vector3 TargetPosition = Vector3.zero;

		private Vector3 actorPosition;

		[SerializeField] private RevertMode editorRevertMode;

		public RevertMode EditorRevertMode { get { return this.editorRevertMode; } set { this.editorRevertMode = value; } }

		[SerializeField] private RevertMode runtimeRevertMode = RevertMode.Finalize;

		public RevertMode RuntimeRevertMode { get { return this.runtimeRevertMode; } set { this.runtimeRevertMode = value; } }

		public RevertInfo[] CacheState()
		{
			var trans = new List<Transform>(GetActors());
			var info = new List<RevertInfo>();

			foreach (var actor in trans)
			{
				if (actor != null)
				{
					Transform actorTransform = actor.GetComponent<Transform>();

					if (actorTransform != null)
					{
						info.Add(new RevertInfo(this, actorTransform, "position", actorTransform.position));
					}
				}
			}

			return info.ToArray();
		}

		public override void Trigger(GameObject Actor)
		{
			if (Actor != null)
			{
				// The interpolation start point, captured once at trigger time.
				actorPosition = Actor.transform.position;
			}
		}

		public override void End(GameObject Actor)
		{
			if (Actor != null)
			{
				// Snapping here lands the actor on the target even if the last update stopped
				// short of t = 1.
				Actor.transform.position = TargetPosition;
			}
		}

		public override void UpdateTime(GameObject actor, float time, float deltaTime)
		{
			// t is the elapsed fraction of the item. For example, time 0.5 in a 2-second item
			// gives t 0.25, a quarter of the way. Vector3.Lerp clamps t to the 0 to 1 range.
			float t = time / Duration;

			LerpPosition(actor, t);

			Debug.Log(string.Format("Time: {0}, Duration: {1}, t: {2}", time, Duration, t));
		}

		private void LerpPosition(GameObject actor, float t)
		{
			if (actor != null)
			{
				actor.transform.position = Vector3.Lerp(actorPosition, TargetPosition, t);
			}
		}

	}
}
