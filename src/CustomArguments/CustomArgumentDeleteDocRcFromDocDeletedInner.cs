/*
 * An internal holder for one IDocDeleted value, which can be set only during object
 * initialization.
 */
using Briraria.Delo.Platform.Storage.Model;

namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    internal class CustomArgumentDeleteDocRcFromDocDeletedInner
    {
        public IDocDeleted DocDeleted { get; init; }
    }
}
