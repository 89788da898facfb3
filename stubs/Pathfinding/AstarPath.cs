// Stand-in for the A* Pathfinding Project (AstarPath, Pathfinding.AstarData): the scene component that holds
// the graphs, scans them, runs queued work items and graph updates, and answers path requests on the frame
// loop (a request made in one frame is delivered to its Seeker in the next Update of AstarPath).
using System;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

public class AstarPath : MonoBehaviour
{
	/// <summary>A unit of work run on the pathfinding side: init once, then update(force) until it returns true.</summary>
	public class AstarWorkItem
	{
		public Action init;
		public Func<bool, bool> update;

		public AstarWorkItem(Action init, Func<bool, bool> update)
		{
			this.init = init;
			this.update = update;
		}
	}

	public static AstarPath active;

	public static OnScanDelegate OnLatePostScan;

	public static OnScanDelegate OnGraphsUpdated;

	public AstarData astarData = new AstarData();

	private readonly Queue<AstarWorkItem> workItems = new Queue<AstarWorkItem>();
	private readonly Queue<GraphUpdateObject> graphUpdates = new Queue<GraphUpdateObject>();
	private readonly List<Path> pathQueue = new List<Path>();

	protected virtual void Awake()
	{
		active = this;
	}

	protected virtual void OnDestroy()
	{
		if (active == this)
		{
			active = null;
		}
	}

	protected virtual void Update()
	{
		FlushWorkItems();
		if (pathQueue.Count > 0)
		{
			List<Path> paths = new List<Path>(pathQueue);
			pathQueue.Clear();
			foreach (Path p in paths)
			{
				p.Calculate(this);
				p.Deliver();
			}
		}
	}

	/// <summary>Builds the nodes of every graph, then runs the post-scan callbacks and the queued work.</summary>
	public void Scan()
	{
		foreach (NavGraph graph in astarData.graphs)
		{
			graph.ScanInternal();
		}
		FloodFill();
		if (OnLatePostScan != null)
		{
			OnLatePostScan(this);
		}
		FlushWorkItems();
		if (OnGraphsUpdated != null)
		{
			OnGraphsUpdated(this);
		}
	}

	public void AddWorkItem(AstarWorkItem item)
	{
		workItems.Enqueue(item);
	}

	/// <summary>Queues a graph update; it is applied with the next batch of work (the next Update or Scan).</summary>
	public void UpdateGraphs(GraphUpdateObject ob)
	{
		graphUpdates.Enqueue(ob);
	}

	/// <summary>Runs the queued work items and graph updates now.</summary>
	public void FlushWorkItems()
	{
		while (workItems.Count > 0)
		{
			AstarWorkItem item = workItems.Dequeue();
			if (item.init != null)
			{
				item.init();
			}
			if (item.update != null)
			{
				int guard = 0;
				while (!item.update(true) && ++guard < 1000)
				{
				}
			}
		}
		if (graphUpdates.Count == 0)
		{
			return;
		}
		bool floodFill = false;
		while (graphUpdates.Count > 0)
		{
			GraphUpdateObject ob = graphUpdates.Dequeue();
			foreach (NavGraph graph in astarData.graphs)
			{
				graph.UpdateArea(ob);
			}
			floodFill |= ob.requiresFloodFill;
		}
		if (floodFill)
		{
			FloodFill();
		}
		if (OnGraphsUpdated != null)
		{
			OnGraphsUpdated(this);
		}
	}

	public NNInfo GetNearest(Vector3 position)
	{
		return GetNearest(position, NNConstraint.None);
	}

	public NNInfo GetNearest(Vector3 position, NNConstraint constraint)
	{
		NNInfo best = new NNInfo();
		float bestDist = float.PositiveInfinity;
		foreach (NavGraph graph in astarData.graphs)
		{
			NNInfo info = graph.GetNearest(position, constraint ?? NNConstraint.None);
			if (info.node == null)
			{
				continue;
			}
			float dist = (info.clampedPosition - position).sqrMagnitude;
			if (dist < bestDist)
			{
				bestDist = dist;
				best = info;
			}
		}
		return best;
	}

	internal void QueuePath(Path p)
	{
		pathQueue.Add(p);
	}

	/// <summary>Numbers the connected regions of walkable nodes (GraphNode.Area); unwalkable nodes get area 0.</summary>
	private void FloodFill()
	{
		uint area = 0;
		foreach (NavGraph graph in astarData.graphs)
		{
			foreach (GraphNode node in graph.AllNodes())
			{
				node.Area = 0;
			}
		}
		Stack<GraphNode> stack = new Stack<GraphNode>();
		foreach (NavGraph graph in astarData.graphs)
		{
			foreach (GraphNode start in graph.AllNodes())
			{
				if (!start.Walkable || start.Area != 0)
				{
					continue;
				}
				area++;
				start.Area = area;
				stack.Push(start);
				while (stack.Count > 0)
				{
					foreach (GraphNode next in stack.Pop().Neighbours())
					{
						if (next.Area == 0 && next.Walkable)
						{
							next.Area = area;
							stack.Push(next);
						}
					}
				}
			}
		}
	}
}

namespace Pathfinding
{
	public delegate void OnScanDelegate(AstarPath script);

	public delegate void OnPathDelegate(Path p);

	/// <summary>The graphs held by AstarPath.</summary>
	public class AstarData
	{
		public NavGraph[] graphs = new NavGraph[0];

		public void AddGraph(NavGraph graph)
		{
			List<NavGraph> list = new List<NavGraph>(graphs);
			list.Add(graph);
			graphs = list.ToArray();
		}

		public bool RemoveGraph(NavGraph graph)
		{
			List<NavGraph> list = new List<NavGraph>(graphs);
			bool removed = list.Remove(graph);
			graphs = list.ToArray();
			return removed;
		}

		public int GetGraphIndex(NavGraph graph)
		{
			return Array.IndexOf(graphs, graph);
		}
	}
}
