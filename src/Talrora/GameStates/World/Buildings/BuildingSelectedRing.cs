using System.Collections.Generic;
using UnityEngine;

namespace Talrora.GameStates.World.Buildings
{
	/// <summary>
	/// The ring drawn on the ground around a selected building (debris being cleared, a building being moved).
	/// Pooled: Get places one at a position, sized to the building's cells; Return puts it back.
	/// </summary>
	public class BuildingSelectedRing : MonoBehaviour
	{
		public enum States
		{
			Active,
			ReadyForMove,
			Blocked
		}

		private static readonly Stack<BuildingSelectedRing> pool = new Stack<BuildingSelectedRing>();

		public States State { get; private set; }

		public static BuildingSelectedRing Get(Vector3 position, int size)
		{
			BuildingSelectedRing ring = null;
			while (ring == null && pool.Count > 0)
			{
				ring = pool.Pop();
			}
			if (ring == null)
			{
				ring = new GameObject("BuildingSelectedRing").AddComponent<BuildingSelectedRing>();
			}

			ring.transform.position = position;
			ring.transform.localScale = new Vector3(size, 1f, size);
			ring.gameObject.SetActive(true);
			ring.SetState(States.Active);
			return ring;
		}

		public static void Return(BuildingSelectedRing ring)
		{
			if (ring == null)
			{
				return;
			}
			ring.gameObject.SetActive(false);
			pool.Push(ring);
		}

		public void SetState(States state)
		{
			State = state;
		}
	}
}
