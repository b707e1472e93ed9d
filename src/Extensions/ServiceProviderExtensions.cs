/*
 * Invalidates cached data for one table. It loads the cached object descriptions and the database
 * model, picks the table's key column name and gets that column's value through getValue. It then
 * passes the resulting type name and value, with every registered invalidator and the app cache,
 * to MemoryCacheInvalidatorDaemon.Invalidate.
 */
using System;

using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching;
using Briraria.Delo.Platform.Storage.Services.Caching.Daemons;
using Briraria.Platform.AppCache;
using Briraria.Platform.AppCache.Model;

using LazyCache;

using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Extensions
{
	/// <summary>
	/// Представляет методы-расширения для <see cref="IServiceProvider"/>.
	/// </summary>
	public static class ServiceProviderExtensions
	{
		public static void InvalidateCachingServices(this IServiceProvider provider, string tableName, Func<string, object> getValue)
		{
			var modelCachingService = provider.GetRequiredService<DbModelCachingService<IDataContext>>();
			var brirariaObjCachingService = provider.GetRequiredService<BrirariaObjectCachingService>();
			var cachingServices = provider.GetServices<ICachingServiceInvalidator<IDataContext>>();
			var cacher = provider.GetRequiredService<IAppCache>();
			// .Result blocks until each cached load completes, because this method is synchronous.
			var brirariaObjects = brirariaObjCachingService.GetOrAddAsync().Result;
			var model = modelCachingService.GetOrAddAsync().Result;

			var brirariaObj = brirariaObjects.BrirariaObjectsByObjectName[tableName];
			var typeName = model.GetTableInterfaceByName(tableName).Name;

			// NameDue is preferred and NameIsn is the fallback; when both are blank, nothing is
			// invalidated.
			var isnName = brirariaObj.NameDue;
			if (string.IsNullOrWhiteSpace(isnName))
			{
				isnName = brirariaObj.NameIsn;
			}

			if (string.IsNullOrWhiteSpace(isnName))
			{
				return;
			}

			// A comma-separated name lists several columns, which one getValue value can't stand
			// for, so the method returns.
			if (isnName.Contains(','))
			{
				return;
			}

			var value = getValue(isnName);
			typeName = MemoryCacheInvalidatorDaemon.ReplaceInterface(typeName, value.ToString());
			MemoryCacheInvalidatorDaemon.Invalidate(cachingServices, cacher, typeName, value);
		}
	}
}
