/*
 * Shows one piece of fruit on a harvestable tree and keeps it in step with its collectible model:
 * the sprite is visible and jiggling while the piece is collectible, and hidden and still
 * otherwise.
 */
using UnityEngine;
using Talrora.DataModel.Buildings;
using Talrora.DataModel;
using Talrora.Managers;
using Core;

namespace Talrora.GameStates.World.Buildings
{
	public class HarvestableTreeCollectible : MonoBehaviour
	{
		[SerializeField]
		private SpriteRenderer spriteRenderer;
		[SerializeField]
		private BoxCollider boxCollider;

		/// <summary>
		/// Range in seconds for the random wait before the jiggle starts, which staggers the start
		/// across pieces.
		/// </summary>
		public const float MIN_ANIMATION_DELAY = 0.5f;
		public const float MAX_ANIMATION_DELAY = 2f;

		private Animation jiggleAnimation;
		private Transform cachedTransform;
		private HarvestableTreeCollectibleModel collectibleModel;

		/// <summary>
		/// Must run before any state call; until then UpdateCollectedState and UpdateView do
		/// nothing.
		/// </summary>
		public void Init(ref HarvestableTreeCollectibleModel collectibleModel)
		{
			this.collectibleModel = collectibleModel;
			jiggleAnimation = GetComponentInChildren<Animation>();
		}

		/// <summary>
		/// Writes the new state into the model, then refreshes the sprite and animation to match
		/// it.
		/// </summary>
		public void UpdateCollectedState(HarvestableTreeCollectibleModel.CollectibleStates state)
		{
			if (collectibleModel == null)
				return;

			collectibleModel.CollectibleState = state;
			UpdateView();
		}

		public void UpdateView()
		{
			if (collectibleModel == null)
				return;

			if (collectibleModel.CollectibleState == HarvestableTreeCollectibleModel.CollectibleStates.COLLECTIBLE)
			{
				spriteRenderer.enabled = true;
				PlayAnimation();
			}
			else
			{
				spriteRenderer.enabled = false;
				StopAnimation();
			}
		}

		public void PlayAnimation()
		{
			if (jiggleAnimation == null)
				return;

			float delay = UnityEngine.Random.Range(MIN_ANIMATION_DELAY, MAX_ANIMATION_DELAY);
			DelayedCallController.DelayCall(delay, PlayAnimationInternal);
		}

		private void PlayAnimationInternal()
		{
			jiggleAnimation.Play();
		}

		public void StopAnimation()
		{
			if (jiggleAnimation == null)
				return;

			// The pending delayed start is cancelled along with the clip, so a hidden piece does
			// not start jiggling afterwards.
			DelayedCallController.CancelCall(PlayAnimationInternal);
			jiggleAnimation.Stop();
		}

		// PROPERTIES
		public Transform CachedTransform
		{
			get
			{
				// The transform is looked up once and reused after that.
				if (cachedTransform == null)
				{
					cachedTransform = transform;
				}

				return cachedTransform;
			}
		}

		public HarvestableTreeCollectibleModel CollectibleModel
		{
			get { return collectibleModel; }
		}

		public BoxCollider BoxCollider
		{
			get { return boxCollider; }
		}
	}
}
