/*
 * Builds mutation and query contexts for a user given as a string id. The id is parsed as a long,
 * and the user is loaded through the caching service. The context is then created by the
 * middleware helper over the injected data context with operation type None. Both context kinds
 * share the same data context.
 */
using Briraria.Delo.Platform.Storage.Constants;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching;
using Briraria.Platform.Storage.Middleware;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Middlewares
{
    internal class MiddlewareContextFactoryDelo : IMiddlewareContextFactory
    {
        private readonly IDataContext _dataContext;
        private readonly UserCachingService _userCachingService;

        public MiddlewareContextFactoryDelo(IDataContext dataContext, UserCachingService userCachingService)
        {
            _dataContext = dataContext;
            _userCachingService = userCachingService;
        }

        public async Task<MutationContext> CreateMutationContextAsync(
            string userId,
            IDictionary<string, object> userData = null,
            CancellationToken cancellationToken = default)
        {
            // The id must parse as a long. For example, "42" yields 42, while "abc", an empty
            // string or null throws InvalidOperationException before any lookup.
            if (!long.TryParse(userId, out var userIdResult))
            {
                throw new System.InvalidOperationException($"userId {userId} has invalid format.");
            }

            // The user object is fetched through the caching service rather than queried here, and
            // the call honours the given cancellation token.
            var user = await _userCachingService.GetUserAsync(userIdResult, cancellationToken);
            return MiddlewareHelper.CreateMutationContext(_dataContext, user, userData, ExtProtOperationType.None, cancellationToken);
        }

        public async Task<QueryContext<TEntity>> CreateQueryContextAsync<TEntity>(
            string userId, 
            IDictionary<string, object> userData = null, 
            CancellationToken cancellationToken = default)
        {
            if (!long.TryParse(userId, out var userIdResult))
            {
                throw new System.InvalidOperationException($"userId {userId} has invalid format.");
            }

            var user = await _userCachingService.GetUserAsync(userIdResult, cancellationToken);
            // Same validation and user lookup as for mutations; only the created context differs.
            return MiddlewareHelper.CreateQueryContext<TEntity>(_dataContext, user, true, null, userData, ExtProtOperationType.None, cancellationToken);
        }
    }
}
