/*
 * Resolves an entity from an alternative key through two cache lookups. First, the alternative key
 * is mapped to the primary key under a "##"-prefixed cache entry that uses AltCacheKeyPolicy. Then
 * that primary key is passed to the base class GetOrAddAsync. Derived classes supply the database
 * lookup by implementing the abstract GetAltFunc against a TDbContextCaching instance. The
 * delegate overload opens a fresh DI scope for each cache miss to run that lookup.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Platform.AppCache.Model;
using Briraria.Platform.Storage;
using LazyCache;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Platform.AppCache;

public abstract class BaseMultiObjectAdditionalCachingService<TDbContext, TDbContextCaching, T, TKey, TAltKey> : BaseMultiObjectCachingService<TDbContext, TDbContextCaching, T, TKey>
	where TDbContext : IDbContext
	where TDbContextCaching : IDbContext
{
	/// <summary>
	/// Returning null here makes GetOrAddAsync(TAltKey) return default without touching the entity
	/// cache.
	/// </summary>
	protected abstract Task<TKey?> GetAltFunc(TDbContextCaching dbContext, TAltKey key, CancellationToken cancellationToken);

	[Obsolete("Используйте конструктор с передачей BaseCachingServiceDependencies")]
	public BaseMultiObjectAdditionalCachingService(IServiceScopeFactory serviceScopeFactory, IAppCache lazyCache, IDictionary<string, (string entityDbSet, bool lessAsFull)> entityInterfaces = null)
		: base(serviceScopeFactory, lazyCache, entityInterfaces) { }

	public BaseMultiObjectAdditionalCachingService(BaseCachingServiceDependencies deps, IDictionary<string, (string entityDbSet, bool lessAsFull)> entityInterfaces = null)
		: base(deps, entityInterfaces) { }

	protected Func<Task<TKey>> GetAltFunc(TAltKey altKey, CancellationToken cancellationToken)
	{
		// LazyCache runs this delegate only on a miss, and the scope is created inside it, so the
		// context is disposed as soon as that single query ends.
		return async () =>
		{
			using var scope = ServiceScopeFactory.CreateScope();

			var dbContext = scope.ServiceProvider.GetRequiredService<TDbContextCaching>();

			return await GetAltFunc(dbContext, altKey, cancellationToken);
		};
	}

	protected async Task<T> GetOrAddAsync(TAltKey altKey, CancellationToken cancellationToken = default)
	{
		// The "##" prefix keeps the alt-key-to-key entry apart from any key that GetCacheKey
		// returns without it.
		var cacheKey = "##" + GetCacheKey(altKey: altKey);
		var key = await LazyCache.GetOrAddAsync(cacheKey, GetAltFunc(altKey, cancellationToken), AltCacheKeyPolicy);

		if (key == null) return default;

		return await GetOrAddAsync(key, cancellationToken);
	}
}
