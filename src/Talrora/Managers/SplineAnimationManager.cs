/*
 * Keeps spline animations by id. Creating one under an id already in use first stops and drops the
 * old one. Each SplineAnimation runs a LeanTween value from 0 to 1 over its duration, owned by the
 * given GameObject. On each update the tween value picks a segment, reports every through-point
 * passed so far, and hands the Catmull-Rom position to onUpdate. When the tween finishes,
 * onComplete runs, and a looping animation then starts again from the beginning.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Talrora.Managers
{
	/// <summary>
	/// Moves a point along a Catmull-Rom spline through a list of points over a duration (the FTUE hand). The first
	/// and last points are control points only: callers repeat their first and last points for that.
	/// </summary>
	public static class SplineAnimationManager
	{
		public class SplineAnimationPoint
		{
			public SplineAnimationPoint(string id, Vector3 position)
			{
				Id = id;
				Position = position;
			}

			public string Id { get; private set; }
			public Vector3 Position { get; private set; }
		}

		public class SplineAnimation
		{
			private readonly GameObject owner;
			private readonly List<SplineAnimationPoint> splinePoints;
			private readonly float duration;
			private readonly Action<Vector3> onUpdate;
			private readonly Action<SplineAnimationPoint> onPointReached;
			private readonly Action onComplete;
			private LTDescr tween;
			private bool loop;
			private int nextPointIndex;

			public SplineAnimation(GameObject owner, List<SplineAnimationPoint> points, float duration, Action<Vector3> onUpdate, Action<SplineAnimationPoint> onPointReached, Action onComplete)
			{
				this.owner = owner;
				// A null list becomes an empty one, so Start later does nothing.
				splinePoints = points ?? new List<SplineAnimationPoint>();
				// The positions are copied into a new list when the animation is built, so later
				// edits to the caller's list have no effect.
				Points = splinePoints.ConvertAll(point => point.Position);
				this.duration = duration;
				this.onUpdate = onUpdate;
				this.onPointReached = onPointReached;
				this.onComplete = onComplete;
			}

			/// <summary>The positions the spline goes through (the first and last are its control points).</summary>
			public List<Vector3> Points { get; private set; }

			public void Start(bool loop)
			{
				// Cancels any running tween, so a restart never leaves two tweens driving the same
				// animation.
				Stop();
				// With fewer than two points no tween starts, so none of the callbacks fire,
				// including onComplete.
				if (Points.Count < 2)
				{
					return;
				}

				this.loop = loop;
				// Index 0 is only a control point, so the first point reported is index 1.
				nextPointIndex = 1;
				// The duration is floored at 0.01 seconds, so a zero or negative duration still
				// gives a tween.
				tween = LeanTween.value(owner, 0f, 1f, Mathf.Max(duration, 0.01f)).setOnUpdate(OnTweenUpdate).setOnComplete(OnTweenComplete);
			}

			public void Stop()
			{
				if (tween != null)
				{
					LeanTween.cancel(tween.uniqueId);
					tween = null;
				}
			}

			private void OnTweenUpdate(float t)
			{
				// Example: 6 points give 3 segments, and t = 0.5 gives scaled 1.5, so segment 1
				// runs from Points[2] to Points[3] at local t 0.5. With 2 or 3 points there is 1
				// segment, and PointAt clamps the indices.
				int segments = Mathf.Max(Points.Count - 3, 1);
				float scaled = Mathf.Clamp01(t) * segments;
				// The Min keeps t = 1 in the last segment at local t 1, rather than one segment
				// past the end.
				int segment = Mathf.Min((int)scaled, segments - 1);

				// Points[segment + 1] is the start of the current segment: report each point once it is reached
				while (nextPointIndex <= segment + 1 || (t >= 1f && nextPointIndex <= Points.Count - 2))
				{
					// Reaching t = 1 flushes every remaining through-point up to Count - 2. With 6
					// points, for example, index 4 is reported even though segment 2 only reaches
					// index 3.
					if (onPointReached != null && nextPointIndex < Points.Count)
					{
						onPointReached(splinePoints[nextPointIndex]);
					}
					nextPointIndex++;
				}

				if (onUpdate != null)
				{
					// The local parameter is scaled minus segment, which lies between 0 and 1.
					onUpdate(CatmullRom(PointAt(segment), PointAt(segment + 1), PointAt(segment + 2), PointAt(segment + 3), scaled - segment));
				}
			}

			private Vector3 PointAt(int index)
			{
				// Clamping repeats the first or last point wherever the four-point window runs
				// past either end of the list.
				return Points[Mathf.Clamp(index, 0, Points.Count - 1)];
			}

			private void OnTweenComplete()
			{
				// Nulled before the callbacks run, so a Stop called from onComplete has nothing to
				// cancel.
				tween = null;
				if (onComplete != null)
				{
					onComplete();
				}
				if (loop)
				{
					// The restart resets nextPointIndex, so every pass reports its points again.
					Start(true);
				}
			}

			private static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
			{
				float t2 = t * t;
				float t3 = t2 * t;
				// Gives p1 at t = 0 and p2 at t = 1, so the curve passes through the two middle
				// points of each window.
				return 0.5f * ((2f * p1) + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
			}
		}

		private static readonly Dictionary<string, SplineAnimation> splineAnimations = new Dictionary<string, SplineAnimation>();

		public static SplineAnimation CreateSplineAnimation(string id, GameObject owner, List<SplineAnimationPoint> points, float duration, Action<Vector3> onUpdate, Action<SplineAnimationPoint> onPointReached = null, Action onComplete = null)
		{
			// Stops any animation already under this id before the new one replaces it.
			DestroySplineAnimation(id);
			SplineAnimation splineAnimation = new SplineAnimation(owner, points, duration, onUpdate, onPointReached, onComplete);
			splineAnimations[id] = splineAnimation;
			return splineAnimation;
		}

		public static void DestroySplineAnimation(string id)
		{
			SplineAnimation splineAnimation;
			if (id != null && splineAnimations.TryGetValue(id, out splineAnimation))
			{
				splineAnimation.Stop();
				splineAnimations.Remove(id);
			}
		}
	}
}
