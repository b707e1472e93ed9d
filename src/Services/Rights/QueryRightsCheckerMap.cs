/*
 * Merges every registered IQueryRightsCheckerMapPart into one lookup from entity type to a
 * checker-building delegate, which QueryRightsCheckerFactory.CreateChecker queries with
 * typeof(TEntity) to build a checker for a user. The map is filled only in the constructor and is
 * read afterwards through CheckerMap.
 */
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Delo.Platform.Storage.Services.Rights.QueryCheckers;
using System;
using System.Collections.Generic;

namespace Briraria.Delo.Platform.Storage.Services.Rights
{
    /// <summary>
    /// Маппинг типов объетов и их проверок прав на query объектов.
    /// </summary>
    public class QueryRightsCheckerMap
    {
        /// <summary>
        /// Маппинг типов объектов и их проверок прав на query объектов.
        /// </summary>
        public IReadOnlyDictionary<Type, Func<IServiceProvider, User, BaseQueryRightsChecker>> CheckerMap => _checkerMap;
        private readonly Dictionary<Type, Func<IServiceProvider, User, BaseQueryRightsChecker>> _checkerMap = new Dictionary<Type, Func<IServiceProvider, User, BaseQueryRightsChecker>>();

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="queryMaps">Список частей проверки прав.</param>
        public QueryRightsCheckerMap(IEnumerable<IQueryRightsCheckerMapPart> queryMaps = null)
        {
            // With no parts the map stays empty, and the factory then falls back to
            // DeniedQueryRightsChecker for every type.
            if (queryMaps != null)
            {
                foreach (var queryMap in queryMaps)
                {
                    foreach(var supportedType in queryMap.SupportedTypes)
                    {
                        foreach(var type in supportedType.Types)
                        {
                            // A type may belong to just one item of one part: a second
                            // registration, even with the same checker, stops construction with
                            // InvalidOperationException, so no part can silently override another.
                            if (_checkerMap.ContainsKey(type))
                            {
                                throw new System.InvalidOperationException("Type " + type.FullName + " already register in IQueryRightsCheckerMapPart. {QueryRightsCheckerMap}");
                            }
                            _checkerMap.Add(type, supportedType.Checker);
                        }
                    }
                }
            }
        }
    }
}
