/*
 * Cache modes numbered from one; default(CacheUse) is 0, which has no named member.
 */
namespace Briraria.Delo.Platform.Storage.Services
{
    public enum CacheUse
    {
        Normal = 1,

        Reload = 2,

        NoCache = 3
    }
}
