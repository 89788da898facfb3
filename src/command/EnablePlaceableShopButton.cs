using Talrora.GameStates.World;

namespace Talrora.Command
{
	/// <summary>
	/// Sets the shop button as available to the player again
	/// </summary>
	public class EnablePlaceableShopButton : BaseCommand
	{
		/// <inheritdoc cref="BaseCommand.Start"/>
        public override void Start()
        {
			// Reverses DisablePlaceableShopButton by setting the same flag back to true.
			WorldUI.Instance.PlaceableShopButtonEnabled = true;

	        Complete();
        }
    }
}
