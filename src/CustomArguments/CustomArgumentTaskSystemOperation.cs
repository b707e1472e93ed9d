/*
 * Declares an internal class that has no members.
 */
namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    internal class CustomArgumentTaskSystemOperation
    {
    }
}
