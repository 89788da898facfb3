/*
 * Owns the region sign, the owl character and their flow parameters, and starts owl flights that
 * carry the sign to a new spot. The sign and the owl are created at a starting position raised by
 * HeightOffset, and each flight target is raised by the same offset. During a flight, Affordable
 * goes to the flight so its override is respected, and Busy stays true until the flight's
 * Completed clears currentFlight. Dispose tears down the flight, then the character, then the
 * sign.
 */
using System;
using Core.AssetManager;
using Talrora.Characters;
using Talrora.DataModel;
using UnityEngine;

namespace Talrora.GameStates.World.Regions
{
	public class RegionUnlockFlowManager : IDisposable
	{
		private const string PARAMS_ASSET_ID = "RegionUnlockFlowParameters";

		private const string SIGN_ASSET_ID = "RegionSign";

		private const string CHARACTER_ID = "owl";

		private RegionUnlockFlowParameters flowParams;

		private RegionSign sign;

		private Character character;

		private OwlFlight currentFlight;

		/// <summary>
		/// The same ids the constructor instantiates.
		/// </summary>
		public static readonly string[] ASSETS_LOADED_ON_START = new string[]
		{
			"RegionUnlockFlowParameters",
			"RegionSign"
		};

		public RegionUnlockFlowManager(Vector3 startingPosition)
		{
			this.flowParams = AssetManager.Instance.Instantiate<RegionUnlockFlowParameters>("RegionUnlockFlowParameters");
			startingPosition.y += this.flowParams.HeightOffset;
			this.sign = AssetManager.Instance.Instantiate<GameObject>("RegionSign").GetComponent<RegionSign>();
			this.sign.transform.position = startingPosition;
			this.character = CharacterManager.CreateCharacterInstance("owl", gs.data.Data.Obj(new object[0]), null);
			this.character.transform.position = startingPosition;
		}

		public bool Busy
		{
			get
			{
				return this.currentFlight != null;
			}
		}

		public bool Affordable
		{
			set
			{
				if (this.currentFlight != null)
				{
					this.currentFlight.Affordable = value;
				}
				else
				{
					this.sign.Affordable = value;
				}
			}
		}

		public float DebrisInstantiationDelay
		{
			get
			{
				// Returns 0 when the parameters asset is missing, using Unity's null comparison.
				return (!(this.flowParams != null)) ? 0f : this.flowParams.DebrisInstantiationDelay;
			}
		}

		public void Dispose()
		{
			// The flight is disposed first so its tweens stop before the character they animate is
			// destroyed.
			if (this.currentFlight != null)
			{
				this.currentFlight.Dispose();
				this.currentFlight = null;
			}
			if (this.character != null)
			{
				this.character.Dispose();
				UnityEngine.Object.Destroy(this.character.gameObject);
				this.character = null;
			}
			if (this.sign != null)
			{
				UnityEngine.Object.Destroy(this.sign.gameObject);
				this.sign = null;
			}
		}

		public void MoveTo(Vector3 newPosition, IContext context)
		{
			newPosition.y += this.flowParams.HeightOffset;
			this.currentFlight = new OwlFlight(this.flowParams.FlightParameters, this.sign, this.character, newPosition, context);
			// Clearing the reference on completion is what makes Busy false again.
			this.currentFlight.Completed += delegate(object _, EventArgs __)
			{
				this.currentFlight = null;
			};
			this.currentFlight.Start();
		}
	}
}
