// Stand-in for the A* Pathfinding Project (Pathfinding): Path/ABPath with an A* search over the graph nodes
// (8 neighbours on grids, edge cost = distance * 1000 + the entered node's penalty), the Seeker that requests
// paths and receives them through pathCallback, PathUtilities, VectorMath, ListPool and RVOController.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	public abstract class Path
	{
		private readonly HashSet<object> claimedBy = new HashSet<object>();

		public List<Vector3> vectorPath = new List<Vector3>();
		public List<GraphNode> path = new List<GraphNode>();
		public bool error;
		public string errorLog = string.Empty;
		public OnPathDelegate callback;

		internal bool IsCalculated { get; private set; }

		/// <summary>Marks the path as failed (a pending request is answered with the error).</summary>
		public void Error()
		{
			error = true;
		}

		public void Claim(object o)
		{
			if (!claimedBy.Add(o))
			{
				throw new ArgumentException("The path is already claimed by this object");
			}
		}

		public bool IsClaimed(object o)
		{
			return claimedBy.Contains(o);
		}

		/// <summary>
		/// Removing the last claim leaves the path as it is in this stub, whereas the library
		/// returns a path to its pool once no claims remain.
		/// </summary>
		public void Release(object o)
		{
			if (!claimedBy.Remove(o))
			{
				throw new ArgumentException("The path was not claimed by this object");
			}
		}

		internal void Calculate(AstarPath astar)
		{
			if (!error)
			{
				CalculatePath(astar);
			}
			IsCalculated = true;
		}

		internal void Deliver()
		{
			if (callback != null)
			{
				callback(this);
			}
		}

		protected abstract void CalculatePath(AstarPath astar);

		protected void Fail(string message)
		{
			error = true;
			errorLog = message;
			path.Clear();
			vectorPath.Clear();
		}
	}

	/// <summary>A path from a start point to an end point.</summary>
	public class ABPath : Path
	{
		public Vector3 originalStartPoint;
		public Vector3 originalEndPoint;
		public Vector3 startPoint;
		public Vector3 endPoint;
		public GraphNode startNode;
		public GraphNode endNode;

		public static ABPath Construct(Vector3 start, Vector3 end, OnPathDelegate callback)
		{
			return new ABPath { originalStartPoint = start, originalEndPoint = end, startPoint = start, endPoint = end, callback = callback };
		}

		protected override void CalculatePath(AstarPath astar)
		{
			NNInfo start = astar.GetNearest(originalStartPoint, NNConstraint.Default);
			NNInfo end = astar.GetNearest(originalEndPoint, NNConstraint.Default);
			if (start.node == null || end.node == null)
			{
				Fail("Couldn't find a walkable node close to the " + (start.node == null ? "start" : "end") + " point");
				return;
			}
			startNode = start.node;
			endNode = end.node;
			startPoint = start.clampedPosition;
			endPoint = end.clampedPosition;
			if (startNode.Area != endNode.Area)
			{
				Fail("The end node cannot be reached from the start node");
				return;
			}
			List<GraphNode> nodes = AStar(startNode, endNode);
			if (nodes == null)
			{
				Fail("Searched all reachable nodes, but could not find the target");
				return;
			}
			path = nodes;
			vectorPath = new List<Vector3>(nodes.Count);
			foreach (GraphNode node in nodes)
			{
				vectorPath.Add(node.WorldPosition);
			}
			vectorPath[0] = startPoint;
			if (nodes.Count == 1)
			{
				vectorPath.Add(endPoint);
			}
			else
			{
				vectorPath[vectorPath.Count - 1] = endPoint;
			}
		}

		private static List<GraphNode> AStar(GraphNode start, GraphNode goal)
		{
			Dictionary<GraphNode, float> g = new Dictionary<GraphNode, float> { { start, 0f } };
			Dictionary<GraphNode, GraphNode> parent = new Dictionary<GraphNode, GraphNode>();
			HashSet<GraphNode> closed = new HashSet<GraphNode>();
			SortedSet<Tuple<float, int, GraphNode>> open = new SortedSet<Tuple<float, int, GraphNode>>(
				Comparer<Tuple<float, int, GraphNode>>.Create((a, b) => a.Item1 != b.Item1 ? a.Item1.CompareTo(b.Item1) : a.Item2.CompareTo(b.Item2)));
			int order = 0;
			open.Add(Tuple.Create(Heuristic(start, goal), order++, start));
			while (open.Count > 0)
			{
				Tuple<float, int, GraphNode> top = open.Min;
				open.Remove(top);
				GraphNode current = top.Item3;
				if (current == goal)
				{
					List<GraphNode> result = new List<GraphNode> { goal };
					while (parent.ContainsKey(current))
					{
						current = parent[current];
						result.Insert(0, current);
					}
					return result;
				}
				if (!closed.Add(current))
				{
					continue;
				}
				foreach (GraphNode next in current.Neighbours())
				{
					if (next == null || !next.Walkable || closed.Contains(next))
					{
						continue;
					}
					float cost = g[current] + current.CostTo(next);
					float known;
					if (g.TryGetValue(next, out known) && known <= cost)
					{
						continue;
					}
					g[next] = cost;
					parent[next] = current;
					open.Add(Tuple.Create(cost + Heuristic(next, goal), order++, next));
				}
			}
			return null;
		}

		private static float Heuristic(GraphNode a, GraphNode b)
		{
			return (a.WorldPosition - b.WorldPosition).magnitude * 1000f;
		}
	}

	/// <summary>Requests paths for its GameObject and hands the results to pathCallback.</summary>
	public class Seeker : MonoBehaviour
	{
		public OnPathDelegate pathCallback;

		private Path currentPath;

		public Path GetCurrentPath()
		{
			return currentPath;
		}

		/// <summary>True when no request is waiting for its answer.</summary>
		public bool IsDone()
		{
			return currentPath == null || currentPath.IsCalculated;
		}

		public Path StartPath(Vector3 start, Vector3 end)
		{
			// This stub throws when no AstarPath is active, whereas the library logs an error and
			// drops the request, so the path is never calculated.
			if (AstarPath.active == null)
			{
				throw new InvalidOperationException("No AstarPath object in the scene");
			}
			if (!IsDone())
			{
				currentPath.Error();
			}
			ABPath p = ABPath.Construct(start, end, null);
			p.callback = OnPathComplete;
			currentPath = p;
			AstarPath.active.QueuePath(p);
			return p;
		}

		private void OnPathComplete(Path p)
		{
			if (p != currentPath)
			{
				return;
			}
			if (pathCallback != null)
			{
				pathCallback(p);
			}
		}
	}

	public static class PathUtilities
	{
		/// <summary>True if both nodes are walkable and in the same connected region.</summary>
		public static bool IsPathPossible(GraphNode a, GraphNode b)
		{
			return a != null && b != null && a.Walkable && b.Walkable && a.Area == b.Area && a.Area != 0;
		}
	}

	public static class VectorMath
	{
		/// <summary>Factor along lineStart..lineEnd of the point closest to point (not clamped).</summary>
		public static float ClosestPointOnLineFactor(Vector3 lineStart, Vector3 lineEnd, Vector3 point)
		{
			Vector3 dir = lineEnd - lineStart;
			float sqrMagn = dir.sqrMagnitude;
			if (sqrMagn <= 0.000001f)
			{
				return 0f;
			}
			return Vector3.Dot(point - lineStart, dir) / sqrMagn;
		}
	}
}

namespace Pathfinding.Util
{
	/// <summary>A pool of lists, to avoid allocations.</summary>
	public static class ListPool<T>
	{
		private static readonly Stack<List<T>> pool = new Stack<List<T>>();

		public static List<T> Claim()
		{
			return pool.Count > 0 ? pool.Pop() : new List<T>();
		}

		public static void Release(List<T> list)
		{
			list.Clear();
			pool.Push(list);
		}
	}
}

namespace Pathfinding.RVO
{
	/// <summary>Local avoidance controller; here it moves its transform by the requested velocity each frame.</summary>
	public class RVOController : MonoBehaviour
	{
		public bool enableRotation = true;

		private Vector3 desiredVelocity;

		public void Move(Vector3 velocity)
		{
			desiredVelocity = velocity;
		}

		protected virtual void Update()
		{
			if (desiredVelocity == Vector3.zero)
			{
				return;
			}
			transform.position += desiredVelocity * Time.deltaTime;
			Vector3 flat = new Vector3(desiredVelocity.x, 0f, desiredVelocity.z);
			if (enableRotation && flat != Vector3.zero)
			{
				transform.rotation = Quaternion.LookRotation(flat);
			}
			desiredVelocity = Vector3.zero;
		}
	}
}
