/*
 * Runs one owl flight that moves the region sign to a new position, driving the character animator
 * and LeanTween in sequence. The sequence is liftoff trigger, clear-fog animation event, liftoff
 * state exit, turn toward the destination and move, then landing. Landing turns the owl back,
 * moves and shows the sign, and waits for the land state exit before raising Completed. During the
 * flight the sign is forced to look affordable, and any Affordable value set meanwhile is held
 * until landing. Dispose cleans up the tweens still tracked in activeTweens.
 */
using System;
using System.Collections.Generic;
using Talrora.DataModel;
using Talrora.Events;
using UnityEngine;

namespace Talrora.GameStates.World.Regions
{
	public class OwlFlight : IDisposable
	{
		/// <summary>
		/// Starts with an empty handler so it can be invoked without a null check.
		/// </summary>
		public event EventHandler Completed = delegate(object sender, EventArgs args)
		{
		};

		public OwlFlight(OwlFlightParameters flightParams, RegionSign sign, Character character, Vector3 newPosition, IContext fogClearContext)
		{
			this.flightParams = flightParams;
			this.sign = sign;
			this.character = character;
			this.newPosition = newPosition;
			this.fogClearContext = fogClearContext;
		}

		/// <summary>
		/// While the flight overrides affordability, the value is only stored and is applied to the
		/// sign in OnFlightComplete.
		/// </summary>
		public bool Affordable
		{
			set
			{
				this.affordable = value;
				if (!this.overridingAffordability)
				{
					this.sign.Affordable = value;
				}
			}
		}

		public void Dispose()
		{
			foreach (LTDescr ltdescr in this.activeTweens)
			{
				ltdescr.cleanup();
			}
			this.activeTweens.Clear();
		}

		public void Start()
		{
			this.overridingAffordability = true;
			this.sign.Affordable = true;
			// Fog is cleared when the animator raises an event whose stringParameter matches the
			// configured name, not at a fixed time.
			this.character.Animator.GetComponent<AnimatorProxy>().WaitForEvent((AnimationEvent e) => e.stringParameter == this.flightParams.ClearFogAnimEventName, new Action<AnimationEvent>(this.OnFogClearEvent));
			AnimationStateEvents.RespondExit(this.character.Animator, this.flightParams.LiftoffStateName, new Action<AnimationStateEventArgs>(this.OnLiftoffComplete));
			this.character.Animator.SetTrigger(this.flightParams.LiftoffTriggerName);
		}

		private void OnFogClearEvent(AnimationEvent e)
		{
			this.sign.Visible = false;
			this.fogClearContext.Apply();
		}

		private void OnLiftoffComplete(AnimationStateEventArgs e)
		{
			// The yaw looks from the destination back toward the character, then subtracts the
			// model's natural facing. For example, a look yaw of 90 with a natural rotation of 45
			// turns the owl to 45 degrees.
			float y = Quaternion.LookRotation(this.character.transform.position - this.newPosition).eulerAngles.y - this.flightParams.NaturalCharacterRotation;
			LTDescr rotate = LeanTween.rotateY(this.character.gameObject, y, this.flightParams.RotateDurationSeconds);
			rotate.setEase(this.flightParams.RotationEaseType);
			rotate.setOnComplete(delegate()
			{
				this.activeTweens.Remove(rotate);
			});
			this.activeTweens.Add(rotate);
			this.character.Animator.SetTrigger(this.flightParams.HoverCompleteTriggerName);
			LTDescr move = LeanTween.move(this.character.gameObject, this.newPosition, this.flightParams.FlightDurationSeconds);
			move.setEase(this.flightParams.FlightEaseType);
			move.setOnComplete(delegate()
			{
				this.activeTweens.Remove(move);
				this.OnFlightComplete();
			});
		}

		private void OnFlightComplete()
		{
			this.character.Animator.SetTrigger(this.flightParams.FlightCompleteTriggerName);
			// Turns the owl back to its rest yaw of 0.
			LTDescr rotate = LeanTween.rotateY(this.character.gameObject, 0f, this.flightParams.RotateDurationSeconds);
			rotate.setEase(this.flightParams.RotationEaseType);
			rotate.setOnComplete(delegate()
			{
				this.activeTweens.Remove(rotate);
			});
			// The sign moves before its stored affordability is restored and before it is made
			// visible again, so it never shows at the old spot.
			this.sign.transform.position = this.newPosition;
			this.sign.Affordable = this.affordable;
			this.overridingAffordability = false;
			this.sign.Visible = true;
			// Completed is raised only after the land state exits, so callers that treat the
			// flight as done still see the landing play out.
			AnimationStateEvents.RespondExit(this.character.Animator, this.flightParams.LandEndStateName, new Action<AnimationStateEventArgs>(this.OnLandComplete));
			this.character.Animator.SetTrigger(this.flightParams.HoverCompleteTriggerName);
		}

		private void OnLandComplete(AnimationStateEventArgs e)
		{
			this.Completed(this, EventArgs.Empty);
		}

		private readonly OwlFlightParameters flightParams;

		private readonly RegionSign sign;

		private readonly Character character;

		private readonly Vector3 newPosition;

		private readonly IContext fogClearContext;

		private bool overridingAffordability;

		private bool affordable;

		/// <summary>
		/// Tweens that are still running and will be cleaned up on Dispose; each removes itself
		/// when it finishes.
		/// </summary>
		private List<LTDescr> activeTweens = new List<LTDescr>();
	}
}
