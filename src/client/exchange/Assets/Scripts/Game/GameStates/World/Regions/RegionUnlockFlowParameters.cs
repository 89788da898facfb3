/*
 * Asset holding the region-unlock flow settings: the owl flight parameters, a vertical offset in
 * world units, and a debris delay in seconds.
 */
using UnityEngine;

namespace Talrora.GameStates.World.Regions
{
	public class RegionUnlockFlowParameters : ScriptableObject
	{
		[SerializeField]
		private OwlFlightParameters flightParameters;

		[SerializeField]
		private float heightOffset = 1.5f;

		[SerializeField]
		private float debrisInstantiationDelay = 0.25f;

		public float HeightOffset
		{
			get
			{
				return this.heightOffset;
			}
		}

		public float DebrisInstantiationDelay
		{
			get
			{
				return this.debrisInstantiationDelay;
			}
		}

		public OwlFlightParameters FlightParameters
		{
			get
			{
				return this.flightParameters;
			}
		}
	}
}
