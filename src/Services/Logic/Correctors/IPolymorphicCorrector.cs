/*
 * Corrects the polymorphic kind and the polymorphic key of a change-tracked EntityEntry, both
 * asynchronously.
 */
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services.Logic.Correctors
{
    /// <summary>
    /// Интерфейс с корректорами
    /// </summary>
    public interface IPolymorphicCorrector
    {
        /// <summary>
        /// Only the kind correction gets the DataContextHelperService; the key correction works
        /// from the entry alone.
        /// </summary>
        Task FixPolymorphicKindAsync(EntityEntry entry, DataContextHelperService dataContextHelper, CancellationToken cancellationToken = default);
        Task FixPolymorphicKeyAsync(EntityEntry entry, CancellationToken cancellationToken = default);
    }
}
