// Stand-in for the A* Pathfinding Project (Pathfinding): NavGraph, GridGraph over the XZ plane, graph nodes,
// nearest-node queries (NNConstraint/NNInfo) and GraphUpdateObject. Nodes start walkable when scanned (no
// physics checks); walkability and penalties change through the nodes and graph updates.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	public abstract class NavGraph
	{
		internal abstract void ScanInternal();

		internal abstract IEnumerable<GraphNode> AllNodes();

		internal abstract NNInfo GetNearest(Vector3 position, NNConstraint constraint);

		internal abstract void UpdateArea(GraphUpdateObject ob);
	}

	public abstract class GraphNode
	{
		private bool walkable = true;

		public bool Walkable
		{
			get { return walkable; }
			set { walkable = value; }
		}

		public uint Penalty { get; set; }

		/// <summary>The connected region of walkable nodes this node belongs to (set by the flood fill).</summary>
		public uint Area { get; internal set; }

		/// <summary>The node's centre in world space.</summary>
		internal Vector3 WorldPosition { get; set; }

		internal abstract IEnumerable<GraphNode> Neighbours();

		internal abstract float CostTo(GraphNode other);
	}

	public class GridNode : GraphNode
	{
		/// <summary>Bit i set = connected to neighbour i (0-3 straight: -z, +x, +z, -x; 4-7 diagonal).</summary>
		internal int connections;

		internal GridGraph graph;

		public int NodeInGridIndex { get; internal set; }

		internal override IEnumerable<GraphNode> Neighbours()
		{
			for (int dir = 0; dir < 8; dir++)
			{
				if ((connections & (1 << dir)) != 0)
				{
					yield return graph.Neighbour(this, dir);
				}
			}
		}

		internal override float CostTo(GraphNode other)
		{
			float dist = (other.WorldPosition - WorldPosition).magnitude;
			if (graph.uniformEdgeCosts)
			{
				dist = graph.nodeSize;
			}
			return dist * 1000f + other.Penalty;
		}

		internal Vector3 ClosestPointOnNode(Vector3 p)
		{
			float half = graph.nodeSize * 0.5f;
			Vector3 c = WorldPosition;
			return new Vector3(Mathf.Clamp(p.x, c.x - half, c.x + half), c.y, Mathf.Clamp(p.z, c.z - half, c.z + half));
		}
	}

	public class GraphCollision
	{
		public bool collisionCheck = true;
		public bool heightCheck = true;
	}

	public class GridGraph : NavGraph
	{
		private static readonly int[] dx = { 0, 1, 0, -1, 1, 1, -1, -1 };
		private static readonly int[] dz = { -1, 0, 1, 0, -1, 1, 1, -1 };

		public int width;
		public int depth;
		public float nodeSize = 1f;
		public Vector3 center;
		public Vector2 unclampedSize;
		/// <summary>
		/// erodeIterations is not read here. The real grid graph erodes that many layers of
		/// walkable nodes next to unwalkable ones after scanning.
		/// </summary>
		public int erodeIterations;
		public bool cutCorners = true;
		public bool uniformEdgeCosts;
		public GraphCollision collision = new GraphCollision();
		public GridNode[] nodes;

		public int Width
		{
			get { return width; }
		}

		public void UpdateSizeFromWidthDepth()
		{
			unclampedSize = new Vector2(width * nodeSize, depth * nodeSize);
		}

		private Vector3 NodeCenter(int x, int z)
		{
			return center + new Vector3((x + 0.5f - width * 0.5f) * nodeSize, 0f, (z + 0.5f - depth * 0.5f) * nodeSize);
		}

		internal override void ScanInternal()
		{
			// The collision settings are never read, so scanning does no raycasts or collider
			// tests, and every node starts walkable and flat at center's height. The real grid
			// graph sets walkability and height from these checks.
			nodes = new GridNode[width * depth];
			for (int z = 0; z < depth; z++)
			{
				for (int x = 0; x < width; x++)
				{
					int i = z * width + x;
					nodes[i] = new GridNode { graph = this, NodeInGridIndex = i, WorldPosition = NodeCenter(x, z) };
				}
			}
			for (int i = 0; i < nodes.Length; i++)
			{
				CalculateConnections(i % width, i / width, nodes[i]);
			}
		}

		internal override IEnumerable<GraphNode> AllNodes()
		{
			return nodes ?? new GridNode[0];
		}

		internal GridNode Neighbour(GridNode node, int dir)
		{
			int x = node.NodeInGridIndex % width + dx[dir];
			int z = node.NodeInGridIndex / width + dz[dir];
			return x < 0 || z < 0 || x >= width || z >= depth ? null : nodes[z * width + x];
		}

		/// <summary>Recomputes the 8-neighbour connections of the node at (x, z) from the walkability around it.</summary>
		public void CalculateConnections(int x, int z, GridNode node)
		{
			node.connections = 0;
			if (!node.Walkable)
			{
				return;
			}
			for (int dir = 0; dir < 4; dir++)
			{
				GridNode other = Neighbour(node, dir);
				if (other != null && other.Walkable)
				{
					node.connections |= 1 << dir;
				}
			}
			for (int dir = 4; dir < 8; dir++)
			{
				GridNode other = Neighbour(node, dir);
				if (other == null || !other.Walkable)
				{
					continue;
				}
				bool sideA = (node.connections & (1 << (dir - 4))) != 0;
				bool sideB = (node.connections & (1 << ((dir - 3) % 4))) != 0;
				if (cutCorners ? (sideA || sideB) : (sideA && sideB))
				{
					node.connections |= 1 << dir;
				}
			}
		}

		/// <summary>The nodes whose centre lies inside the bounds on the XZ plane.</summary>
		public List<GraphNode> GetNodesInArea(Bounds b)
		{
			List<GraphNode> result = new List<GraphNode>();
			if (nodes == null)
			{
				return result;
			}
			foreach (GridNode node in nodes)
			{
				Vector3 p = node.WorldPosition;
				if (p.x >= b.min.x && p.x <= b.max.x && p.z >= b.min.z && p.z <= b.max.z)
				{
					result.Add(node);
				}
			}
			return result;
		}

		internal override void UpdateArea(GraphUpdateObject ob)
		{
			List<GraphNode> inside = GetNodesInArea(ob.bounds);
			if (inside.Count == 0)
			{
				return;
			}
			// updatePhysics and resetPenaltyOnPhysics are not read here, so only walkability and
			// penalty change before connections are recomputed. The real grid graph re-runs its
			// physics checks on the area when updatePhysics is set.
			foreach (GraphNode node in inside)
			{
				ob.Apply(node);
			}
			Bounds grown = ob.bounds;
			grown.Expand(new Vector3(nodeSize * 2f, 0f, nodeSize * 2f));
			foreach (GraphNode node in GetNodesInArea(grown))
			{
				GridNode g = (GridNode)node;
				CalculateConnections(g.NodeInGridIndex % width, g.NodeInGridIndex / width, g);
			}
		}

		internal override NNInfo GetNearest(Vector3 position, NNConstraint constraint)
		{
			NNInfo info = new NNInfo();
			if (nodes == null || nodes.Length == 0)
			{
				return info;
			}
			int x = Mathf.Clamp(Mathf.FloorToInt((position.x - center.x) / nodeSize + width * 0.5f), 0, width - 1);
			int z = Mathf.Clamp(Mathf.FloorToInt((position.z - center.z) / nodeSize + depth * 0.5f), 0, depth - 1);
			GridNode best = nodes[z * width + x];
			if (!constraint.Suitable(best))
			{
				best = null;
				float bestDist = constraint.maxDistance * constraint.maxDistance;
				foreach (GridNode node in nodes)
				{
					float d = (node.WorldPosition - position).sqrMagnitude;
					if (d <= bestDist && constraint.Suitable(node))
					{
						bestDist = d;
						best = node;
					}
				}
			}
			if (best != null)
			{
				info.node = best;
				info.clampedPosition = best.ClosestPointOnNode(position);
			}
			return info;
		}
	}

	/// <summary>Which nodes a nearest-node query may return.</summary>
	public class NNConstraint
	{
		public bool constrainWalkability = true;
		public bool walkable = true;
		public float maxDistance = 100f;

		public static NNConstraint Default
		{
			get { return new NNConstraint(); }
		}

		public static NNConstraint None
		{
			get { return new NNConstraint { constrainWalkability = false, maxDistance = float.PositiveInfinity }; }
		}

		public virtual bool Suitable(GraphNode node)
		{
			return !constrainWalkability || node.Walkable == walkable;
		}
	}

	public struct NNInfo
	{
		public GraphNode node;
		public Vector3 clampedPosition;
	}

	/// <summary>A change to the nodes inside a bounds, applied by AstarPath.UpdateGraphs.</summary>
	public class GraphUpdateObject
	{
		public Bounds bounds;
		public bool updatePhysics = true;
		public bool resetPenaltyOnPhysics = true;
		public bool requiresFloodFill = true;
		public bool modifyWalkability;
		public bool setWalkability;
		public int addPenalty;

		/// <summary>The nodes announced through WillUpdateNode.</summary>
		public readonly List<GraphNode> changedNodes = new List<GraphNode>();

		public GraphUpdateObject(Bounds b)
		{
			bounds = b;
		}

		public virtual void WillUpdateNode(GraphNode node)
		{
			if (!changedNodes.Contains(node))
			{
				changedNodes.Add(node);
			}
		}

		public virtual void Apply(GraphNode node)
		{
			if (modifyWalkability)
			{
				node.Walkable = setWalkability;
			}
			node.Penalty = (uint)Math.Max(0, (int)node.Penalty + addPenalty);
		}
	}
}
