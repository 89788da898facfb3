namespace Talrora.GameStates.World.Buildings
{
	using System;
	using System.Collections;
	using UnityEngine;
	using Core;

	/// <summary>
	/// This is a container for small group of crates in the centerpiece building during timed orders
	/// </summary>
	public class TimedOrdersBuildingOrderContainer : MonoBehaviour
	{
		#region constants

		public const int NUM_CRATES_PER_CONTAINER = 3;

		#endregion

		#region public variables
		#endregion

		#region private variables

		[SerializeField]
		private float createCreationDelay = 0.4f;

		[SerializeField]
		private float crateCreationStaggerTime = 0.2f;

		private TimedOrdersBuildingCrateContainer[] crateContainers;

		private DataModel.TimedOrdersOrderSetModel orderSetModel;

		private int numCratesCreated;

		#endregion

		#region events

		/// <summary>
		/// Occurs when the crates in this container have completed creation.
		/// </summary>
		public Action<TimedOrdersBuildingOrderContainer> CratesCreatedEvent;

		#endregion

		/// <summary>
		/// Initializes this container based on the given order set model
		/// </summary>
		/// <param name="staggerCrateCreation">If true, there will be a delay between crate creation</param>
		public void Init(DataModel
			.TimedOrdersOrderSetModel orderSetModel,
			bool staggerCrateCreation)
		{
			this.orderSetModel = orderSetModel;
			crateContainers = GetComponentsInChildren<TimedOrdersBuildingCrateContainer>(true);

			// Reset so that a repeated Init counts from zero.
			numCratesCreated = 0;

			// Cargo model i goes to crate container i, so there must be at least as many crate
			// containers as cargo models.
			for(int i = 0; i < orderSetModel.CargoModels.Count; i++)
			{
				if (staggerCrateCreation)
				{
					StartCoroutine(CreateStaggeredCrate(i));
				}
				else
				{
					crateContainers[i].Init(orderSetModel.CargoModels[i]);
					OnCrateCreated();
				}
			}
		}

		/// <summary>
		/// Creates a crate at the given index after a slight delay
		/// </summary>
		private IEnumerator CreateStaggeredCrate(int index)
		{
			// Each crate waits its own delay. With the defaults, crates 0, 1 and 2 appear at 0.4s,
			// 0.6s and 0.8s.
			yield return new WaitForSeconds(
				(index * crateCreationStaggerTime) + createCreationDelay);

			crateContainers[index].Init(orderSetModel.CargoModels[index]);
			OnCrateCreated();
		}

		/// <summary>
		/// Callback for a crate container created this container.
		/// </summary>
		private void OnCrateCreated()
		{
			numCratesCreated += 1;

			// Fires once the count reaches the cargo count. With no cargo models the loop never
			// runs, so the event is never raised.
			if (numCratesCreated >= orderSetModel.CargoModels.Count && CratesCreatedEvent != null)
			{
				CratesCreatedEvent(this);
			}
		}

		/// <summary>
		/// Disposes this container
		/// </summary>
		public void Dispose()
		{
			if (crateContainers != null) // a container is given crates only while an order set is loaded
			foreach(TimedOrdersBuildingCrateContainer crateContainer in crateContainers)
			{
				crateContainer.Dispose();
			}

			// Stops staggered creations still waiting, so they cannot initialize crates after
			// disposal.
			StopAllCoroutines();
		}

		/// <summary>
		/// Gets the crate containers.
		/// </summary>
		/// <value>The crate containers.</value>
		public TimedOrdersBuildingCrateContainer[] CrateContainers
		{
			get
			{
				return crateContainers;
			}
		}
	}
}
