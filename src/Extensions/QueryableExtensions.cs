using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using Briraria.Platform.Storage;

using LinqKit;

namespace Briraria.Delo.Platform.Storage.Extensions
{
	/// <summary>
	/// Представляет extension-методы <see cref="IQueryable{T}"/> для системы платформы.
	/// </summary>
	public static class QueryableExtensions
	{
		/// <summary>
		/// Выполняет фильтрацию последовательности значений на основе предиката по нескольким ключам.
		/// </summary>
		public static IQueryable<T> Where<T, TKey>(this IQueryable<T> source, IEnumerable<TKey> keys, Func<TKey, Expression<Func<T, bool>>> keyComparer)
			where T : class, IKeyedEntity
		{
			// Conditions are joined with And, so each row must match every key.
			var condition = PredicateBuilder.New<T>();
			foreach (var key in keys)
			{
				// And on the builder keeps the combined expression, so the result of the call is
				// not needed.
				condition.And(keyComparer(key));
			}
			return source.Where(condition);
		}
	}
}
