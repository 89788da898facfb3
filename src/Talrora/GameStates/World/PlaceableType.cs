namespace Talrora.GameStates.World
{
	/// <summary>
	/// The placeable/cell type ids that fit with any type: "default" (a plain cell) and "other".
	/// Grid.IsPlaceableTypeCompatibleWithCellType compares cell type ids against their Value.
	/// </summary>
	public sealed class PlaceableType
	{
		public static readonly PlaceableType Default = new PlaceableType("default");
		public static readonly PlaceableType Other = new PlaceableType("other");

		private PlaceableType(object value)
		{
			Value = value;
		}

		public object Value { get; private set; }

		public override string ToString()
		{
			return (string)Value;
		}
	}
}
