namespace Talrora.GameStates.World.Buildings
{
	using UnityEngine;

	/// <summary>
	/// Behaviour component for the barrier placed across train tracks when train stations are locked
	/// </summary>
	public class TrainTrackBarrier : MonoBehaviour
	{
		#region constants
		#endregion

		#region public variables
		#endregion

		#region private variables

		/// <summary>
		/// Set by TrainTrackBarrierProxy right after it instantiates the barrier; null until then.
		/// </summary>
		private TrainTrackBarrierProxy parentProxy;

		#endregion

		#region getters/setters

		/// <summary>
		/// Gets or sets the parent proxy.
		/// </summary>
		/// <value>The parent proxy.</value>
		public TrainTrackBarrierProxy ParentProxy
		{
			get
			{
				return parentProxy;
			}

			set
			{
				parentProxy = value;
			}
		}

		#endregion
	}
}
