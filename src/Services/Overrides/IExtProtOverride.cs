/*
 * Lets an override return a possibly changed isActive flag, given ExtProtInfo.
 */
using Briraria.Delo.Abstractions.ExtProt;

namespace Briraria.Delo.Platform.Storage.Services.Overrides
{
    public interface IExtProtOverride
    {
        bool IsActive(bool isActive, ExtProtInfo info);
    }
}
