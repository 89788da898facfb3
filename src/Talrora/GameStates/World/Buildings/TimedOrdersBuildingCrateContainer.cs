namespace Talrora.GameStates.World.Buildings
{
	using System;
	using Core;
	using Core.AssetManager;
	using UnityEngine;

	/// <summary>
	/// Container class for the crates that appear on top of the centerpiece building during timed
	/// orders
	/// </summary>
	public class TimedOrdersBuildingCrateContainer : MonoBehaviour
	{
		#region public variables
		#endregion

		#region private variables

		[SerializeField]
		private float flyToHoverLocationTime = 0.75f;

		[SerializeField]
		private float flyToBalloonTime = 0.3f;

		[SerializeField]
		private float flyAnimationStaggerDelay;

		[SerializeField]
		private Transform crateAnimationSplinePoint;

		private DataModel.TimedOrdersCargoModel cargoModel;

		private WorldTimedOrderCrate crate;

		private Transform hoverTarget;

		#endregion

		#region events

		/// <summary>
		/// Occurs when this container has reached the hover target position after being filled.
		/// </summary>
		public Action<TimedOrdersBuildingCrateContainer> ReachedHoverTargetEvent;

		#endregion

		/// <summary>
		/// Initializes this container to represent the given cargo model
		/// </summary>
		/// <param name="cargoModel">The cargo model to create a crate for</param>
		public void Init(DataModel.TimedOrdersCargoModel cargoModel)
		{
			this.cargoModel = cargoModel;

			// A crate exists only while timed orders are ACTIVE and this cargo's order set is
			// Loading. Otherwise Crate stays null, so callers must check it before animating.
			if (Managers
				.TimedOrdersManager
				.Instance
				.TimedOrdersModel
				.TimedOrderState == DataModel
				.TimedOrdersModel
				.TimedOrderStates
				.ACTIVE
				&& cargoModel.OrderSetModel.OrderSetState == DataModel
				.TimedOrdersOrderSetModel
				.States
				.Loading)
			{
				CreateCrate();
			}
		}

		/// <summary>
		/// Disposes this container
		/// </summary>
		public void Dispose()
		{
			// Nulling crate makes a second Dispose call do nothing.
			if (crate != null)
			{
				crate.Dispose();
				Destroy(crate.gameObject);
				crate = null;
			}
		}

		/// <summary>
		/// Creates a crate to represent the given cargo model
		/// </summary>
		private void CreateCrate()
		{
			crate = AssetManager
				.Instance
				.Instantiate<GameObject>(WorldTimedOrderCrate.ASSET_ID)
				.GetComponent<WorldTimedOrderCrate>();

			// Passing false drops the prefab's world pose so the crate takes its local layout
			// under this container.
			crate.transform.SetParent(transform, false);
			crate.Init(this, cargoModel);
		}

		/// <summary>
		/// Animates the crate to the given hover target transform
		/// </summary>
		/// <param name="hoverTarget">Hover target.</param>
		public void AnimateCrateToHoverTarget(Transform hoverTarget)
		{
			this.hoverTarget = hoverTarget;

			// Turned off so the crate stops receiving raycast hits while it flies and hovers.
			crate.BoxCollider.enabled = false;

			// LeanTween splines treat the first and last points as control points. Duplicating the
			// ends makes the visible path run from the crate, through the spline point, to the
			// hover target.
			Vector3[] path = new Vector3[]
			{
				crate.CachedTransform.position,
				crate.CachedTransform.position,
				crateAnimationSplinePoint.position,
				hoverTarget.position,
				hoverTarget.position
			};

			// flyAnimationStaggerDelay lets several containers launch one after another. The
			// shadow hides only once the tween actually starts, not during the delay.
			LeanTween
				.moveSpline(crate.gameObject, path, flyToHoverLocationTime)
				.setDelay(flyAnimationStaggerDelay)
				.setEase(LeanTweenType.easeInOutQuad)
				.setOnStart(HideCrateShadow)
				.setOnComplete(OnReachedHoverTarget);
		}

		/// <summary>
		/// Hides the crate shadow for fade sync up issues with the skinned mesh
		/// </summary>
		private void HideCrateShadow()
		{
			crate.CrateShadow.SetActive(false);
		}

		/// <summary>
		/// Animates the crate to the balloon target transform
		/// </summary>
		/// <param name="balloonTarget">Balloon target.</param>
		public void AnimateCrateToBalloonTarget(Transform balloonTarget)
		{
			// Keeping world position here means the crate leaves the hover target without jumping.
			crate.transform.SetParent(transform);
			LeanTween
				.move(crate.gameObject, balloonTarget, flyToBalloonTime)
				.setDelay(flyAnimationStaggerDelay)
				.setOnComplete(OnReachedHoverTarget)
				.setEase(LeanTweenType.easeInOutQuad);

			// Same duration and delay as the move, so the crate shrinks to nothing as it reaches
			// the balloon.
			LeanTween
				.scale(crate.gameObject, Vector3.zero, flyToBalloonTime)
				.setDelay(flyAnimationStaggerDelay);
		}

		/// <summary>
		/// Called when the crate container has reached the hover target position
		/// </summary>
		private void OnReachedHoverTarget()
		{
			// Parenting to the hover target makes the landed crate follow the hover animation.
			crate.transform.SetParent(hoverTarget);

			if (ReachedHoverTargetEvent != null)
			{
				ReachedHoverTargetEvent(this);
			}
		}

		/// <summary>
		/// Gets the crate.
		/// </summary>
		/// <value>The crate.</value>
		public WorldTimedOrderCrate Crate
		{
			get
			{
				return crate;
			}
		}

		/// <summary>
		/// Gets the cargo model.
		/// </summary>
		/// <value>The cargo model.</value>
		public DataModel.TimedOrdersCargoModel CargoModel
		{
			get
			{
				return cargoModel;
			}
		}
	}
}
