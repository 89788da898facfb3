namespace Talrora.DataModel
{
	/// <summary>
	/// Kind of character (config "characters.&lt;id&gt;.type", parsed ignoring case).
	/// </summary>
	public enum CharacterType
	{
		None,
		Character,
		Kitten
	}
}
