/*
 * Declares DefaultLogger as an empty class with no members.
 */
namespace Talrora.Utils
{
    public class DefaultLogger
    {
    }
}
