/*
 * Drives the look of one farm plot by choosing which crop object is shown for a good id and which
 * state child is active inside that crop, along with particle effects for the ready and rush
 * states. Init gathers the children of the "crops" object. SetCrop and SetState then match those
 * children's names against the good id and the state string. ChangeState is the animated path: it
 * cancels any pending LeanTween call on this object and plays an outro for the old state, where
 * only ReadyToHarvest waits on its tweens. Its completion callback then swaps the crop and state
 * and starts the intro tweens.
 */
using UnityEngine;
using System;

using Talrora.DataModel;

namespace Talrora.GameStates.World.Buildings
{
	public class FarmPlotVisual : MonoBehaviour
	{
		[SerializeField]
		private GameObject hightlight = null;
		[SerializeField]
		private ParticleSystem finishedParticles = null;
		[SerializeField]
		private ParticleSystem rushParticles = null;

		/// <summary>
		/// Filled once by Init and walked by SetCrop, so Init must run before SetCrop or
		/// ChangeState.
		/// </summary>
		private Transform[] crops = null;

		/// <summary>
		/// ChangeState sets this as soon as a change is requested, before the outro finishes. Init
		/// does not set it, so the first ChangeState call with a non-null state always runs.
		/// </summary>
		private string previousState;
	
		private string currentGood;

		private Transform currentCrop = null;	//crops are different per goodId and state

		public void Init(string goodId, string state)
		{
			//gather our crop prefabs which are named with their good id so we can activate the correct ones upon crop change
			Transform cropsRoot = transform.FindChild("crops");
			crops = new Transform[cropsRoot.childCount];
			for(int i = 0; i < crops.Length; ++i)
			{
				crops[i] = cropsRoot.GetChild(i);
			}

			// SetCrop must come first because SetState returns early while currentCrop is null.
			if(!string.IsNullOrEmpty(goodId))
				SetCrop(goodId);
			if(!string.IsNullOrEmpty(state))
				SetState(state);
		}

		public void SetCrop(string goodId)
		{
			// Passing the same good id again leaves the active crop and the rush particles
			// untouched.
			if(goodId == currentGood)
				return;

			currentGood = goodId;

			foreach(Transform crop in crops)
			{
				if(crop.name == goodId)
				{
					currentCrop = crop;
					crop.gameObject.SetActive(true);
				}
				else
				{
					crop.gameObject.SetActive(false);
				}
			}

			// Any crop switch turns the rush particles off.
			SetRushFXActive(false);
		}

		/// <summary>
		/// It sets a state directly and assumes that the appropriate crop is already set.
		/// </summary>
		/// <param name="state">State.</param>
		private void SetState(string state)
		{
			if(currentCrop == null)
				return;

			// Only the child whose name equals the state string stays active. Its tweens are
			// disabled and rewound, so it shows its start pose until PlayStateIntro or
			// PlayStateOutro enables them.
			foreach(Transform child in currentCrop)
			{
				bool show = child.name == state;
				child.gameObject.SetActive(show);
				if(show)
				{
					foreach(UITweener tween in child.GetComponents<UITweener>())
					{
						tween.enabled = false;
						tween.ResetToBeginning();
					}
				}
			}

			// Finished particles show only in ReadyToHarvest and are hidden for every other state.
			if(state == FarmPlot.StateToStringMap[FarmPlot.PlotVisualStates.ReadyToHarvest])
			{
				if(finishedParticles != null)
					finishedParticles.gameObject.SetActive(true);
			}
			else if(finishedParticles != null)
			{
				finishedParticles.gameObject.SetActive(false);
			}
		}

		public void ChangeState(string goodId, string newState)
		{
			if(newState == previousState)
				return;

			// Cancelling drops a delayed completion left by an earlier ReadyToHarvest outro, so
			// rapid changes apply only the latest crop and state.
			LeanTween.cancel(this.gameObject);

			PlayStateOutro(previousState, 
				() => {
					SetCrop(goodId);
					SetState(newState);
					PlayStateIntro(newState);
				});

			previousState = newState;
		}

		private void PlayStateIntro(string state)
		{
			if(currentCrop == null)
				return;

			// Only Seedling and PlantingTutorial play intro tweens; other states appear without
			// animation.
			if(state == FarmPlot.StateToStringMap[FarmPlot.PlotVisualStates.Seedling]
				|| state == FarmPlot.StateToStringMap[FarmPlot.PlotVisualStates.PlantingTutorial])
			{
				Transform child = currentCrop.FindChild(state);
				if(child != null)
				{
					foreach(UITweener tween in child.GetComponents<UITweener>())
					{
						tween.enabled = true;
					}
				}
			}
		}

		private void PlayStateOutro(string state, Action onComplete)
		{
			if(currentCrop == null)
			{
				onComplete();
				return;
			}

			if(state == FarmPlot.StateToStringMap[FarmPlot.PlotVisualStates.ReadyToHarvest])		//this is the only state we animate the outroduction of
			{
				SetHarvestFXActive(true);

				Transform child = currentCrop.FindChild(state);
				if(child != null)
				{
					// The wait is the longest tween duration. For example, tweens of 0.3 and 0.8
					// seconds give a 0.8 second delay before onComplete runs.
					float totalDuration = 0f;
					foreach(UITweener tween in child.GetComponents<UITweener>())
					{
						tween.enabled = true;
						totalDuration = Mathf.Max(tween.duration, totalDuration);
					}
					child.gameObject.SetActive(true);

					LeanTween.delayedCall(this.gameObject, totalDuration, onComplete);
				}
				else
				{
					onComplete();
				}
			}
			else
			{
				onComplete();
			}
		}

		public void SetRushFXActive(bool active)
		{
			if(rushParticles != null)
				rushParticles.gameObject.SetActive(active);
		}

		private void SetHarvestFXActive(bool active)
		{
			if(currentCrop == null)
				return;	

			Transform harvestFX = currentCrop.transform.FindChild("HarvestFX");
			if(harvestFX == null)
				return;

			harvestFX.gameObject.SetActive(true);
		}

		/// <summary>
		/// Adds to the current sorting order rather than replacing it, so two calls with 10 turn an
		/// order of 3 into 23. Inactive renderers are included.
		/// </summary>
		public void SetRenderSortOffset(int offset)
		{
			SpriteRenderer[] renderers = this.GetComponentsInChildren<SpriteRenderer>(true);
			foreach(SpriteRenderer renderer in renderers)
			{
				renderer.sortingOrder = renderer.sortingOrder + offset;
			}
		}

		public void Clicked(bool selected)
		{
			hightlight.SetActive(selected);
		}
	}
}
