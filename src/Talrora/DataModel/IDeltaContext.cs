namespace Talrora.DataModel
{
	/// <summary>
	/// A numeric change (currency, XP, item count) to apply to the UI once shown.
	/// </summary>
	public interface IDeltaContext
	{
		long DeltaValue { get; }

		void Apply();
	}
}
