using Talrora.GameStates.World;

namespace Talrora.Command
{
	/// <summary>
	/// Disables the placeable shop button so it is no accessible by the player
	/// </summary>
	public class DisablePlaceableShopButton : BaseCommand
	{
		/// <inheritdoc cref="BaseCommand.Start"/>
        public override void Start()
        {
			// EnablePlaceableShopButton sets this same flag back to true.
			WorldUI.Instance.PlaceableShopButtonEnabled = false;

	        Complete();
        }
    }
}
