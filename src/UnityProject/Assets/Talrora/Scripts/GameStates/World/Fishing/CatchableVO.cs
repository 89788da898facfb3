/*
 * Holds the state of one fish spot: which fish it is, the great-catch flag, the amount and whether
 * it was caught. CatchableView treats an empty FishId as a fish not yet revealed, and Dispose
 * resets every field to that state.
 */
using UnityEngine;

namespace Talrora.GameStates.World.Fishing
{
	public class CatchableVO
	{
		public CatchableVO() { }

		public CatchableVO(string fishId, bool greatCatch = false, int fishAmount = 0, bool caught = false)
		{
			FishId = fishId;
			GreatCatch = greatCatch;
			FishAmount = fishAmount;
			Caught = caught;
		}

		public string FishId { get; set; }
		public bool GreatCatch { get; set; }
		public int FishAmount { get; set; }
		public bool Caught { get; set; }

		public void Dispose()
		{
			FishId = default(string);
			GreatCatch = default(bool);
			FishAmount = default(int);
			Caught = default(bool);
		}
	}
}
