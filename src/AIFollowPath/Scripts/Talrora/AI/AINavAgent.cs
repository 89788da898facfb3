using System;
using Pathfinding;
using Pathfinding.RVO;
using UnityEngine;

namespace Talrora.AI
{
	[AddComponentMenu("Pathfinding/AI/AINavAgent")]
	[RequireComponent(typeof(Seeker))]
	public class AINavAgent : MonoBehaviour {

		#region Public Fields

		public float repathRate = 15; // How often it should check for new paths, in seconds
		public bool canSearch = true;
		public bool canMove = true;
		private Vector3 targetPosition;

		private float speed = 1.5f;

		public float turningSpeed = 3f;
		public float slowdownDistance = 0.8f;
		public float pickNextWaypointDist = 2;
		public float forwardLook = 1;
		public float endReachedDistance = 0.5f;
		public bool closestOnPathCheck = true;

		#endregion

		#region Private Fields

		protected Seeker seeker;
		protected Transform cachedTransform;
		protected Path path;
		protected CharacterController controller;
		protected RVOController rvoController;
		protected Rigidbody rigidBody;

		protected int currentWaypointIndex;

		protected float minMoveScale = 0.05f;

		/// <summary>
		/// Starting at float.MinValue makes the first TrySearchPath always pass the rate check.
		/// </summary>
		protected float lastRepath = float.MinValue;
		/// <summary>
		/// Starting at float.MinValue keeps the 0.3 s check in OnPathComplete false until a
		/// waypoint has actually been passed.
		/// </summary>
		protected float lastFoundWaypointTime = float.MinValue;
		protected Vector3 lastFoundWaypointPosition;

		protected Vector3 targetPoint;
		protected Vector3 targetDirection;
		protected bool targetReached;

		protected bool startHasRun;

		#endregion

		#region Properties

		public float Speed
		{
			get { return speed; }
			// Setting Speed also overwrites turningSpeed with twice the speed, e.g. speed 1.5
			// gives turningSpeed 3.
			set { speed = value; turningSpeed = speed * 2; }
		}

		/// <summary>
		/// True if the agent has reached to the last point in its current path.
		/// </summary>
		public bool TargetReached { get { return targetReached; } }

		/// <summary>
		/// The location that the agent is trying to reach.
		/// </summary>
		public Vector3 TargetPosition
		{
			get { return targetPosition; }
			set { targetPosition = value; }
		}

		/// <summary>
		/// Controls the ability of the agent to search for a path.
		/// </summary>
		public bool CanSearch
		{
			get { return canSearch; }
			set { canSearch = value; }
		}

		/// <summary>
		/// Controls the ability of the agent to move.<br></br>
		/// Useful in cases where the model is does not match the movement that would be applied to the returned path.
		/// </summary>
		public bool CanMove
		{
			get { return canMove; }
			set { canMove = value; }
		}

		/// <summary>
		/// The Transform referenced by the AI.<br></br>
		/// This is cached to prevent contantly calling <c>transform</c> on the component.<br></br>
		/// Only update this reference if you are sure the referenced object has changed!
		/// </summary>
		public Transform CachedTransform
		{
			get
			{
				if (cachedTransform == null) { cachedTransform = transform; }
				return cachedTransform;
			}
		}

		#endregion

		#region Callbacks

		/// <summary>
		/// Called once when the agent has reached its target.
		/// </summary>
		public Action OnTargetReachedCallback;
		/// <summary>
		/// Called once when there is no path available for the agent.
		/// </summary>
		public Action OnNoPathAvailableCallback;

		#endregion
		#region Lifecycle


		/// <summary>
		/// Must run before StartPathing, since it assigns the seeker and subscribes OnPathComplete.
		/// Dispose undoes the subscription.
		/// </summary>
		public virtual void Init()
		{
			seeker = GetComponent<Seeker>();
			controller = GetComponent<CharacterController>();
			rvoController = GetComponent<RVOController>();
			if (rvoController != null)
			{
				// Rotation is applied by RotateTowards in LateUpdate, so the RVO controller must
				// not also rotate the agent.
				rvoController.enableRotation = false;
			}
			rigidBody = GetComponent<Rigidbody>();
			seeker.pathCallback += OnPathComplete;
		}

		public virtual void Dispose()
		{
			seeker.pathCallback -= OnPathComplete;
			CancelPathing();
		}

		/// <summary>
		/// Does nothing until StartPathing has set startHasRun, so enabling the component alone
		/// never starts a search.
		/// </summary>
		protected virtual void OnEnable()
		{
			if (startHasRun)
			{
				//Search for path as soon as the script is enabled (based on default implementation).
				lastRepath = float.MinValue;
				lastFoundWaypointPosition = GetFeetPosition();
				TrySearchPath();
			}
		}

		protected virtual void OnDisable()
		{
			CancelPathing();
		}

		#endregion

		/// <summary>
		/// Begins pathing to targetPosition.
		/// </summary>
		public void StartPathing()
		{
			//Stop any currently-running pathing by forcing the seeker to cancel any existing jobs, as well as release the currently held path (if any)
			CancelPathing();

			startHasRun = true;
			// OnEnable is called directly to reuse its immediate search. CancelPathing above has
			// already set canSearch back to true, so the search is not blocked.
			OnEnable();
		}

		/// <summary>
		/// Stops pathing to targetPosition.
		/// </summary>
		public void CancelPathing()
		{
			// An unfinished request is marked as errored. If its callback still arrives,
			// OnPathComplete treats it as no path.
			if (seeker != null && !seeker.IsDone()) { seeker.GetCurrentPath().Error(); }

			// Only a claim this agent holds is released.
			if (path != null && path.IsClaimed(this)) { path.Release(this); }
			path = null;

			//Agent is no longer pathing, clean up in case we were paused during pathing
			canSearch = true;
			canMove = true;
		}

		/// <summary>
		/// Returns the seconds until the next search may start, or repathRate when one just
		/// started. Example: repathRate 15 with the last search 10 s ago returns 5. Results are
		/// never below 0.
		/// </summary>
		protected float TrySearchPath()
		{
			if (Time.time - lastRepath >= repathRate && canSearch)
			{
				SearchPath();
				return repathRate;
			}
			else
			{
				float v = repathRate - (Time.time - lastRepath);
				return v < 0 ? 0 : v;
			}
		}

		/// <summary>
		/// Paths to the graph position nearest targetPosition, not the raw target. With no node
		/// nearby, no-path is reported at once.
		/// </summary>
		protected virtual void SearchPath()
		{
			lastRepath = Time.time;

			if (AstarPath.active != null)
			{
				NNInfo nearest = AstarPath.active.GetNearest(targetPosition);

				if (nearest.node != null)
				{
					//Disable searching while we track a pathing operation
					seeker.StartPath(GetFeetPosition(), nearest.clampedPosition);
					// Blocks further searches until OnPathComplete sets canSearch back.
					canSearch = false;
				}
				else
				{
					OnNoPathAvailable();
				}
			}
			else
			{
				// In this case neither the path callback nor the no-path callback fires.
				Debug.LogWarning("AstarPath.active is null. How? I'm not sure.");
			}
		}

		protected virtual void OnNoPathAvailable()
		{
			// Clearing path stops LateUpdate movement before the callback runs, so the callback
			// may start a new path.
			path = null;

			if (OnNoPathAvailableCallback != null)
			{
				OnNoPathAvailableCallback();
			}
		}

		protected virtual void OnTargetReached()
		{
			// Clearing path stops LateUpdate movement before the callback runs, so the callback
			// may start a new path.
			path = null;

			if (OnTargetReachedCallback != null)
			{
				OnTargetReachedCallback();
			}
		}

		/// <summary>
		/// canSearch is re-enabled first, even for failed results. Anything that is not an ABPath
		/// counts as no path.
		/// </summary>
		protected virtual void OnPathComplete(Path _p)
		{
			//Enable other paths to search
			canSearch = true;

			ABPath p = _p as ABPath;

			if (p == null || p.error)
			{
				OnNoPathAvailable();
				return;
			}

			//Claim the new path
			if (!p.IsClaimed(this))
			{
				p.Claim(this);
			}

			if (path != null && path.IsClaimed(this))
			{
				path.Release(this);
			}


			//Assign new path
			path = p;
			// CalculateVelocity raises this to at least 1, since a segment needs index - 1.
			currentWaypointIndex = 0;
			targetReached = false;

			//Reset path positions
			if (closestOnPathCheck)
			{
				// Replays CalculateVelocity from p1 toward the feet, at 1-unit steps, to skip
				// waypoints passed while the path was computing. p1 is the last waypoint pass if
				// it was under 0.3 s ago, else the path start. Example: 5 units apart with
				// pickNextWaypointDist 2 gives steps 2, sampling 0, 1 and 2 units from p1.
				Vector3 p1 = Time.time - lastFoundWaypointTime < 0.3f ? lastFoundWaypointPosition : p.originalStartPoint;
				Vector3 p2 = GetFeetPosition();
				Vector3 dir = p2 - p1;
				float magn = dir.magnitude;
				dir /= magn;
				int steps = (int)(magn / pickNextWaypointDist);

				for (int i = 0; i <= steps; i++)
				{
					// These calls can also fire OnTargetReached if a sample lies within
					// endReachedDistance of the last waypoint.
					CalculateVelocity(p1);
					p1 += dir;
				}
			}
		}

		protected virtual Vector3 GetFeetPosition()
		{
			return CachedTransform.position;
		}

		protected virtual void LateUpdate()
		{
			if (!canMove || !IsPathValid()) { return; }

			// Only the Transform branch below scales by Time.deltaTime. The others receive the
			// per-second velocity as is.
			Vector3 dir = CalculateVelocity(GetFeetPosition());

			//Make sure the agent does not move on the Y axis
			dir.y = 0;

			if (rvoController != null)
			{
				// Use RVOController to get collision avoidance
				rvoController.Move(dir);
			}
			else if (controller != null)
			{
				controller.SimpleMove(dir);
			}
			else if (rigidBody != null)
			{
				rigidBody.AddForce(dir);
			}
			else
			{
				CachedTransform.Translate(dir * Time.deltaTime, Space.World);
			}

			// Uses the targetDirection that CalculateVelocity stored in this frame.
			RotateTowards(targetDirection);
		}

		/// <summary>
		/// Squared distance in the XZ plane, ignoring height. Example: (0,5,0) to (3,0,4) gives 25,
		/// compared against squared thresholds.
		/// </summary>
		protected float XZSqrMagnitude(Vector3 a, Vector3 b)
		{
			float dx = b.x - a.x;
			float dz = b.z - a.z;
			return dx * dx + dz * dz;
		}

		/// <summary>
		/// Returns a velocity along the current facing, scaled by alignment and slowdown. As side
		/// effects it advances currentWaypointIndex, stores targetDirection and targetPoint, and
		/// fires OnTargetReached once per path.
		/// </summary>
		protected Vector3 CalculateVelocity(Vector3 currentPosition)
		{
			if (!IsPathValid()) { return Vector3.zero; }

			var path_ = path.vectorPath;

			// A one-point path gets the current position inserted as its start so a segment always
			// exists. This changes path.vectorPath itself.
			if (path_.Count == 1) { path_.Insert(0, currentPosition); }
			if (currentWaypointIndex >= path_.Count) { currentWaypointIndex = path_.Count - 1; }
			if (currentWaypointIndex <= 1) { currentWaypointIndex = 1; }

			while (true)
			{
				if (currentWaypointIndex < path_.Count - 1)
				{
					//There is a "next path segment"
					float dist = XZSqrMagnitude(path_[currentWaypointIndex], currentPosition);
					// Skips every waypoint within pickNextWaypointDist in XZ, but never the last
					// one, which is judged by endReachedDistance instead.
					if (dist < pickNextWaypointDist * pickNextWaypointDist)
					{
						lastFoundWaypointPosition = currentPosition;
						lastFoundWaypointTime = Time.time;
						currentWaypointIndex++;
					}
					else
					{
						break;
					}
				}
				else { break; }                                                            //There are no more "path segments"
			}

			Vector3 dir = path_[currentWaypointIndex] - path_[currentWaypointIndex - 1];
			Vector3 targetPosition = CalculateTargetPoint(currentPosition, path_[currentWaypointIndex - 1], path_[currentWaypointIndex]);

			dir = targetPosition - currentPosition;

			float targetDist = dir.magnitude;

			// Ratio is 0 at the target and 1 at slowdownDistance or beyond, e.g. targetDist 0.4
			// over 0.8 gives 0.5. A slowdownDistance of 0 yields 0 here.
			float slowdown = slowdownDistance == 0 ? 0 : Mathf.Clamp01(targetDist / slowdownDistance);

			this.targetDirection = dir;
			this.targetPoint = targetPosition;


			if (currentWaypointIndex == path_.Count - 1 && targetDist <= endReachedDistance)
			{
				// targetReached keeps the callback to one call per path. OnPathComplete resets it.
				if (!targetReached) { targetReached = true; OnTargetReached(); }

				//Send a move request, this ensures gravity is applied
				return Vector3.zero;
			}

			Vector3 forward = CachedTransform.forward;

			float dot = Vector3.Dot(dir.normalized, forward);
			// A floor of minMoveScale lets the agent creep while facing away. Example: speed 1.5
			// with dot ≤ 0.05 gives 0.075 before slowdown.
			float sp = speed * Mathf.Max(dot, minMoveScale) * slowdown;

			if (Time.deltaTime > 0)
			{
				// Caps one frame's travel at half the remaining distance: targetDist 0.2 at
				// deltaTime 0.02 allows at most 5. Skipped when deltaTime is 0 to avoid dividing
				// by zero.
				sp = Mathf.Clamp(sp, 0, targetDist / (Time.deltaTime * 2));
			}

			// Moves along the current facing, not toward the target. RotateTowards turns the
			// agent.
			Vector3 velocity = forward * sp;

			velocity.y = 0;

			return velocity;
		}

		/// <summary>
		/// Rotates in the specified direction.
		/// Considers <see cref="turningSpeed"/>.
		/// </summary>
		protected virtual void RotateTowards(Vector3 dir)
		{
			// LookRotation cannot build a rotation from a zero vector.
			if (dir == Vector3.zero) { return; }

			Quaternion rot = CachedTransform.rotation;
			Quaternion toTarget = Quaternion.LookRotation(dir);

			// Example: turningSpeed 3 at 60 fps covers 5% of the remaining angle per frame.
			rot = Quaternion.Slerp(rot, toTarget, turningSpeed * Time.deltaTime);

			Vector3 euler = rot.eulerAngles;
			// Keeps only yaw so the agent stays upright.
			euler.z = 0;
			euler.x = 0;
			rot = Quaternion.Euler(euler);

			CachedTransform.rotation = rot;
		}

		/// <summary>
		/// Look-ahead point on segment a–b at p's height. p is projected onto the segment, then
		/// moved forwardLook minus its side distance further along, never past b. Example: a
		/// (0,0,0), b (10,0,0), p (2,0,0.5) and forwardLook 1 give (2.5,0,0).
		/// </summary>
		protected Vector3 CalculateTargetPoint(Vector3 p, Vector3 a, Vector3 b)
		{
			a.y = p.y;
			b.y = p.y;

			float magn = (a - b).magnitude;
			// A zero-length segment would divide by zero below.
			if (magn == 0) { return a; }

			float closest = Mathf.Clamp01(VectorMath.ClosestPointOnLineFactor(a, b, p));
			Vector3 point = (b - a) * closest + a;
			float distance = (point - p).magnitude;

			float targetDist = Mathf.Clamp(forwardLook - distance, 0, forwardLook);
			float targetFactor = targetDist / magn;
			targetFactor = Mathf.Clamp(targetFactor + closest, 0, 1);

			return (b - a) * targetFactor + a;
		}

		private bool IsPathValid()
		{
			return path != null && path.vectorPath != null && path.vectorPath.Count > 0;
		}
	}
}
