/*
 * Asset holding the animator names, timings and easing that OwlFlight reads. The string fields
 * must match the owl's animator controller and animation events. The durations are in seconds and
 * are passed directly to LeanTween.
 */
using UnityEngine;

namespace Talrora.GameStates.World.Regions
{
	public class OwlFlightParameters : ScriptableObject
	{
		[SerializeField]
		private string clearFogAnimEventName = "clearfog";

		[SerializeField]
		private string liftoffTriggerName = "Liftoff";

		[SerializeField]
		private string liftoffStateName = "lift_off";

		[SerializeField]
		private float naturalCharacterRotation = 45f;

		[SerializeField]
		private float rotateDurationSeconds = 1f;

		[SerializeField]
		private LeanTweenType rotationEaseType = LeanTweenType.easeInOutQuad;

		[SerializeField]
		private string hoverCompleteTriggerName = "HoverComplete";

		[SerializeField]
		private float flightDurationSeconds = 3f;

		[SerializeField]
		private LeanTweenType flightEaseType = LeanTweenType.easeInOutQuad;

		[SerializeField]
		private string flightCompleteTriggerName = "FlightComplete";

		[SerializeField]
		private string landEndStateName = "land";

		public string ClearFogAnimEventName
		{
			get
			{
				return this.clearFogAnimEventName;
			}
		}

		public string LiftoffTriggerName
		{
			get
			{
				return this.liftoffTriggerName;
			}
		}

		public string LiftoffStateName
		{
			get
			{
				return this.liftoffStateName;
			}
		}

		public float NaturalCharacterRotation
		{
			get
			{
				return this.naturalCharacterRotation;
			}
		}

		public float RotateDurationSeconds
		{
			get
			{
				return this.rotateDurationSeconds;
			}
		}

		public LeanTweenType RotationEaseType
		{
			get
			{
				return this.rotationEaseType;
			}
		}

		public string HoverCompleteTriggerName
		{
			get
			{
				return this.hoverCompleteTriggerName;
			}
		}

		public float FlightDurationSeconds
		{
			get
			{
				return this.flightDurationSeconds;
			}
		}

		public LeanTweenType FlightEaseType
		{
			get
			{
				return this.flightEaseType;
			}
		}

		public string FlightCompleteTriggerName
		{
			get
			{
				return this.flightCompleteTriggerName;
			}
		}

		public string LandEndStateName
		{
			get
			{
				return this.landEndStateName;
			}
		}
	}
}
