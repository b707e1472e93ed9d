/*
 * Registers the query-rights checker for each Delo model type with QueryRightsCheckerMap: each
 * item pairs a delegate that builds a new checker from a service provider and user with the entity
 * types it guards. Several items take their types from a SupportedTypes collection on the checker
 * class, others name a single interface inline. The map looks types up by exact Type equality with
 * typeof(TEntity), so a type reaches its checker only if it is listed here as written; any other
 * type is left to DeniedQueryRightsChecker by the factory.
 */
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Delo.Platform.Storage.Services.Rights.QueryCheckers;
using Briraria.Platform.Storage.Middleware;
using System;
using System.Collections.Generic;

namespace Briraria.Delo.Platform.Storage.Services.Rights
{
    /// <summary>
    /// Маппинг типов объектов и их проверок прав на query объектов.
    /// IQueryRightsCheckerMapPart для моделей delo.
    /// </summary>
    public class QueryRightsCheckerMapPartDelo : IQueryRightsCheckerMapPart
    {
        /// <summary>
        /// The list is static, so every instance of this part exposes the same items, and the map
        /// enumerates each item's Types while it is built. Item order does not affect lookup, but
        /// no type may appear in two items here or in another part, or the map constructor throws
        /// InvalidOperationException. Inline single types use HashSet or List interchangeably
        /// because Types is only enumerated. The IAppHost entry, for example, yields
        /// AppHostQueryRightsChecker, which throws a NO_RIGHT business error unless the user holds
        /// the Admin Delo right.
        /// </summary>
        private static readonly List<QueryRightsCheckerMapPartItem> _supportedTypes
            = new List<QueryRightsCheckerMapPartItem>()
                {
                    new QueryRightsCheckerMapPartItem(checker: (provider, user) => new SevAssociationQueryRightsChecker(provider, user),
                                                              types: new HashSet<Type>(){ typeof(ISevAssociation) }),
                    new QueryRightsCheckerMapPartItem(checker: (provider, user) => new SevSubscribeQueryRightsChecker(provider, user),
                                                              types: new HashSet<Type>(){ typeof (ISevSubscribe) }),
                    new QueryRightsCheckerMapPartItem(checker: (provider, user) => new SevReportQueryRightsChecker(provider, user),
                                                              types: new HashSet<Type>(){ typeof(ISevReport) }),
                    new QueryRightsCheckerMapPartItem(checker: (provider, user) => new PermissiveQueryRightsChecker(provider, user),
                                                      types: PermissiveQueryRightsChecker.SupportedTypes),
                    new QueryRightsCheckerMapPartItem(checker: (provider, user) => new UserListsQueryRightsChecker(provider, user),
                                                      types: UserListsQueryRightsChecker.SupportedTypes),
                    new QueryRightsCheckerMapPartItem(checker: (provider, user) => new PrjQueryRightsChecker(provider, user),
                                                      types: PrjQueryRightsChecker.SupportedTypes),
                    new QueryRightsCheckerMapPartItem(checker: (provider, user) => new PrjTaskQueryRightsChecker(provider, user),
                                                      types: PrjTaskQueryRightsChecker.SupportedTypes),
                    new QueryRightsCheckerMapPartItem(checker: (provider, user) => new DocRcQueryRightsChecker(provider, user),
                                                      types: DocRcQueryRightsChecker.SupportedTypes),
                    new QueryRightsCheckerMapPartItem(checker: (provider, user) => new ResolutionQueryRightsChecker(provider, user),
                                                      types: ResolutionQueryRightsChecker.SupportedTypes),
                    new QueryRightsCheckerMapPartItem(checker: (provider, user) => new RefFileQueryRightsChecker(provider, user),
                                                      types: RefFileQueryRightsChecker.SupportedTypes),
                    new QueryRightsCheckerMapPartItem(checker: (provider, user) => new RefLinkQueryRightsChecker(provider, user),
                                                      types: RefLinkQueryRightsChecker.SupportedTypes),
                    new QueryRightsCheckerMapPartItem(checker: (provider, user) => new UfolderQueryRightsChecker(provider, user),
                                                      types: UfolderQueryRightsChecker.SupportedTypes),
                    new QueryRightsCheckerMapPartItem(checker: (provider, user) => new ProtQueryRightsChecker(provider, user),
                                                      types: ProtQueryRightsChecker.SupportedTypes),
                    new QueryRightsCheckerMapPartItem(checker: (provider, user) => new AppHostQueryRightsChecker(provider, user),
                                                              types: new HashSet<Type>(){ typeof(IAppHost) }),
                    new QueryRightsCheckerMapPartItem(checker: (provider, user) => new CustomStorageQueryRightsChecker(provider, user),
                                                              types: new HashSet<Type>(){ typeof(ICustomStorage) }),
                    new QueryRightsCheckerMapPartItem(checker: (provider, user) => new WapiSessionQueryRightsChecker(provider, user),
                                                              types: new HashSet<Type>(){ typeof(IWapiSession) }),
                    new QueryRightsCheckerMapPartItem(checker: (provider, user) => new BufQueryRightsChecker(provider, user),
                                                              types: BufQueryRightsChecker.SupportedTypes),
                    new QueryRightsCheckerMapPartItem(checker: (provider, user) => new NtfyQueryRightsChecker(provider, user),
                                                              types: NtfyQueryRightsChecker.SupportedTypes),
                    new QueryRightsCheckerMapPartItem(checker: (provider, user) => new NtfyClosedQueryRightsChecker(provider, user),
                                                              types: NtfyClosedQueryRightsChecker.SupportedTypes),
                    new QueryRightsCheckerMapPartItem(checker: (provider, user) => new TempRcQueryRightsChecker(provider, user),
                                                              types: new HashSet<Type>(){ typeof(ITempRc) }),
                    new QueryRightsCheckerMapPartItem(checker: (provider, user) => new ExtProtQueryRightsChecker(provider, user),
                                                      types: ExtProtQueryRightsChecker.SupportedTypes),
                    new QueryRightsCheckerMapPartItem(checker: (provider, user) => new ForumQueryRightsChecker(provider, user),
                                                      types: ForumQueryRightsChecker.SupportedTypes),
                    new QueryRightsCheckerMapPartItem(checker: (provider, user) => new DossierQueryRightsChecker(provider, user),
                                                      types: DossierQueryRightsChecker.SupportedTypes),
                    new QueryRightsCheckerMapPartItem(checker: (provider, user) => new DocDeletedQueryRightsChecker(provider, user),
                                                      types: new List<Type>(){ typeof(IDocDeleted) }),
                    new QueryRightsCheckerMapPartItem(checker: (provider, user) => new SupportInfoQueryRightsChecker(provider, user),
                                                      types: new List<Type>(){ typeof(ISupportInfo) }),
                    new QueryRightsCheckerMapPartItem(checker: (provider, user) => new InventoryQueryRightsChecker(provider, user),
                                                      types: InventoryQueryRightsChecker.SupportedTypes)
                };

        /// <inheritdoc />
        public IReadOnlyList<QueryRightsCheckerMapPartItem> SupportedTypes => _supportedTypes;
    }
}
