/*
 * Keeps the SevReports items of document and project cards tied to their owner. The static table
 * gives, for IDocRc and IPrjRc, the key column to copy into IsnDoc and the KindDoc value used when
 * the owner is not an IDocRc. FixSevReport applies both rules. FixPolymorphicKindAsync runs it
 * only for items where the owner or the item reports a change, and also sets Owner.
 * FixPolymorphicKeyAsync runs it for every item of an entry passing IsAddOrUpdate.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;

using Microsoft.EntityFrameworkCore.ChangeTracking;

using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.Services.Logic.Correctors
{
    /// <summary>
    /// Корректор способа рассылки
    /// </summary>
    public class PolymorphicCorrectorSevReport : IPolymorphicCorrector
    {
        private static readonly Dictionary<Type, (String dueColumnName, Int64? type)> _sevReportTypes = new Dictionary<Type, (String dueColumnName, Int64? type)>
        {
            { typeof(IDocRc), (nameof(IDocRc.IsnDoc), null) },
            { typeof(IPrjRc), (nameof(IPrjRc.IsnPrj), 7) },
        };

        private static void FixSevReport(IKeyedEntity entity, ISevReport sevReport, String key, Int64? type)
        {
            // The check is made on the runtime entity rather than on the table key. A card whose
            // KindDoc is zero or less leaves the report's KindDoc as it was, while any other
            // owner, here IPrjRc, writes the table value 7.
            if (entity is IDocRc docRc)
            {
                if (docRc.KindDoc > 0)
                {
                    sevReport.KindDoc = docRc.KindDoc;
                }
            }
            else
            {
                sevReport.KindDoc = type;
            }

            // For example, an IsnPrj of 15 sets IsnDoc to 15. A zero key, or one that is not an
            // Int64, leaves IsnDoc unchanged.
            if (entity[key] is Int64 isn && isn > 0)
            {
                sevReport.IsnDoc = isn;
            }
        }

        #region IPolymorphicCorrector

        /// <summary>
        /// Корректировка типов у доступа на объект. 
        /// </summary>
        public Task FixPolymorphicKindAsync(EntityEntry entry, DataContextHelperService dataContextHelper, CancellationToken cancellationToken = default)
        {
            var entity = (IKeyedEntity)entry.Entity;
            var mainInterface = entity.GetDataContextMainInterface();
            if (!entry.State.IsAddOrUpdateOrUnchanged() || !_sevReportTypes.TryGetValue(mainInterface, out var property))
            {
                return Task.CompletedTask;
            }

            // The SevReports property must hold a non-null collection of ISevReport, since the
            // cast and the foreach both depend on it.
            foreach (ISevReport item in (IEnumerable<ISevReport>)entity["SevReports"])
            {
                var sevEntry = dataContextHelper.DataContext.Entry(item);

                if (sevEntry.State.HasAnyChange() || entry.State.HasAnyChange())
                {
                    FixSevReport(entity, item, property.dueColumnName, property.type);

                    // The Owner link is set only in this pass. FixPolymorphicKeyAsync updates the
                    // key and kind fields but not Owner.
                    item.Owner = entity;
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Заполнение идентификатора объекта у доступа на объект. Нужно делать во время
        /// сохранения, а не после, так как при сохранении происходит формирование строк ключа.
        /// </summary>
        public Task FixPolymorphicKeyAsync(EntityEntry entry, CancellationToken cancellationToken = default)
        {
            var entity = (IKeyedEntity)entry.Entity;
            var mainInterface = entity.GetDataContextMainInterface();
            if (!entry.State.IsAddOrUpdate() || !_sevReportTypes.TryGetValue(mainInterface, out var property))
            {
                return Task.CompletedTask;
            }

            // Every item is refreshed regardless of its own tracking state, because only the
            // owner's state gates this pass.
            foreach (ISevReport item in (IEnumerable<ISevReport>)entity["SevReports"])
            {
                FixSevReport(entity, item, property.dueColumnName, property.type);
            }

            return Task.CompletedTask;
        }

        #endregion
    }
}
