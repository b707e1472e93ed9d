/*
 * Supplies QueryRightsCheckerMap with the checkers for settings types: IUserSetting gets
 * UserSettingQueryRightsChecker, while IAppSettings is mapped explicitly to
 * DeniedQueryRightsChecker.
 */
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Delo.Platform.Storage.Services.Rights.QueryCheckers;
using Briraria.Platform.AppSettings;
using System.Collections.Generic;

namespace Briraria.Delo.Platform.Storage.Services.Rights
{
    public class QueryRightsCheckerMapPartAppSettings : IQueryRightsCheckerMapPart
    {
        /// <summary>
        /// Denied gives the same result as leaving IAppSettings unmapped, but registering it
        /// reserves the type, so another part that also maps it makes the map constructor throw.
        /// </summary>
        private static readonly List<QueryRightsCheckerMapPartItem> _supportedTypes = new List<QueryRightsCheckerMapPartItem>()
                {
                    new QueryRightsCheckerMapPartItem(checker: (provider, user) => new DeniedQueryRightsChecker(provider, user),
                                                      types: new[]{ typeof(IAppSettings) }),
                    new QueryRightsCheckerMapPartItem(checker: (provider, user) => new UserSettingQueryRightsChecker(provider, user),
                                                      types: new[]{ typeof(IUserSetting) }),
                };

        /// <inheritdoc />
        public IReadOnlyList<QueryRightsCheckerMapPartItem> SupportedTypes => _supportedTypes;
    }
}
