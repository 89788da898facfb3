namespace Talrora.GameStates.World.Buildings
{
	using UnityEngine;

	/// <summary>
	/// This is the flag part of the timed orders building
	/// </summary>
	public class TimedOrdersBuildingFlag : MonoBehaviour
	{
		#region constants

		public const string ANIM_ENTER = "Enter";
		public const string ANIM_ENTER_IDLE = "EnterIdle";
		public const string ANIM_EXIT = "Exit";
		public const string ANIM_EXIT_IDLE = "ExitIdle";
		public const string ANIM_IDLE = "Idle";
		public const string ANIM_OPEN = "Open";

		private const string COLOR_REPLACEMENT_MATERIAL = "train_diffuse";

		#endregion

		#region public variables
		#endregion

		#region private variables

		[SerializeField]
		private Color32 flagColor;

		private Animator animator;

		private SkinnedMeshRenderer meshRenderer;

		#endregion

		/// <summary>
		/// Initializes this flag
		/// </summary>
		/// <param name="orderSetModel">order set that this flag represents</param>
		public void Init(Talrora
			.DataModel
			.TimedOrdersOrderSetModel orderSetModel)
		{
			// Components are cached only here, so PlayAnimation before Init has no animator.
			animator = GetComponent<Animator>();
			meshRenderer = GetComponentInChildren<SkinnedMeshRenderer>(true);

			// With no order set the flag stays in its exited pose and is never tinted.
			if (orderSetModel == null)
			{
				PlayAnimation(ANIM_EXIT_IDLE);
				return;
			}

			// Renderer.materials returns per-renderer instances, so the tint affects only this
			// flag. Instance names carry a suffix, which is why Contains is used.
			foreach (Material material in meshRenderer.materials)
			{
				if (material.name.Contains(COLOR_REPLACEMENT_MATERIAL))
				{
					material.SetColor("_tint", flagColor);
				}
			}

			// Any state not listed leaves the animator on its default state.
			switch (orderSetModel.OrderSetState)
			{
				case DataModel
					.TimedOrdersOrderSetModel
					.States
					.WaitingToLoad:
					PlayAnimation(ANIM_EXIT_IDLE);
					break;

				case DataModel
					.TimedOrdersOrderSetModel
					.States
					.Loading:
					PlayAnimation(ANIM_ENTER_IDLE);
					break;

				case DataModel
					.TimedOrdersOrderSetModel
					.States
					.Filled:
					PlayDelayedAnimation(UnityEngine.Random.Range(0f, 1f), ANIM_IDLE);
					break;
			}
		}

		/// <summary>
		/// Plays the given animation.
		/// </summary>
		/// <param name="animationName">Animation name.</param>
		public void PlayAnimation(string animationName)
		{
			animator.Play(animationName);
		}

		/// <summary>
		/// Plays the given animation after a slight delay.
		/// </summary>
		/// <param name="delay">Delay.</param>
		/// <param name="animationName">Animation name.</param>
		public void PlayDelayedAnimation(float delay, string animationName)
		{
			StartCoroutine(PlayDelayedAnimationInternal(delay, animationName));
		}

		/// <summary>
		/// Plays the given animation after a slight delay
		/// </summary>
		/// <returns>The delayed animation internal.</returns>
		/// <param name="delay">Delay.</param>
		/// <param name="animationName">Animation name.</param>
		private System.Collections.IEnumerator PlayDelayedAnimationInternal(
			float delay,
			string animationName)
		{
			yield return new WaitForSeconds(delay);
			PlayAnimation(animationName);
		}
	}
}
