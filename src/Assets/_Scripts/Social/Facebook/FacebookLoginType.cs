/*
 * Distinguishes the two Facebook login kinds: read and publish.
 */
namespace Talrora.Social.Facebook
{
	public enum FacebookLoginType
	{
		Read,
		Publish
	}
}
