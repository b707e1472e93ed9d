using System.Collections.Generic;
using System.Linq;

using Briraria.Delo.Platform.Storage.Services.Logic;

namespace Briraria.Delo.Platform.Storage.Extensions
{
	/// <summary>
	/// Представляет методы-расширения для <see cref="MutationEntry"/>.
	/// </summary>
	public static class MutationEntryExtensions
	{
		/// <summary>
		/// Возвращает признак изменения любого из полей.
		/// </summary>
		public static bool AnyFieldsChanged(this MutationEntry entry, params string[] propNames)
		{
			// Stops at the first changed property; an empty list means nothing changed.
			foreach (var name in propNames)
			{
				var oldValue = entry.OriginalValues[name];
				var newValue = entry.CurrentValues[name];

				// Uses object.Equals, so two nulls count as equal and boxed values compare by
				// value.
				if (!Equals(oldValue, newValue))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Возвращает сущности указанного типа из коллекции.
		/// </summary>
		public static IEnumerable<T> Get<T>(this IEnumerable<MutationEntry> entryCollection)
		{
			// Skips entries whose entity is not of type T, and keeps their order.
			return entryCollection.Select(p => p.Entity).OfType<T>();
		}
	}
}
