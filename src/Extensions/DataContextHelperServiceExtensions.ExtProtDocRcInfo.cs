using System.Linq.Expressions;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.EntityFrameworkCore.TvpOperations;

namespace Briraria.Delo.Platform.Storage.Extensions
{
    public static partial class DataContextHelperServiceExtensions
    {
        /// <summary>
        /// Сведения о регистрационной карточке документа для расширенного протокола.
        /// </summary>
        /// <param name="dch">Сервис DbContext.</param>
        /// <param name="entity">Сущность, ссылающаяся на РК документа.</param>
        /// <param name="ct">Токен отмены</param>
        /// <returns>Кортеж из:
        /// - кода состояния,
        /// - идентификатора документа,
        /// - сообщения для расширенного протокола.</returns>
        public static async Task<(long? stateCode, long? isnDoc, string message)> ExtProtDocRcInfo<T>(
            this DataContextHelperService dch, T entity, CancellationToken ct = default)
            where T : IKeyedEntity
        {
            // Loads the registration card linked to the entity through its "DocRc" reference; a
            // null result means no card was found and the method still returns normally.
            var docRc = await dch.GetEntityFromReferenceAsync<IDocRc>(
                "DocRc", entity, ct);

            string message = null;

            // Without a card there is nothing to describe, so the message stays null and no
            // document group lookup is made.
            if (docRc != null)
            {
                var dueDocgroup = await dch.DocgroupCachingService.GetDocgroupAsync(docRc.DueDocgroup, ct);
                // The date is fixed to day.month.year with the current culture's separator, and
                // the group name comes from its classifier entry; a null group here would throw.
                message = string.Format(Model.Localization.ExtProtMessages.EXTPROT_1, docRc.FreeNum, docRc.DocDate.ToString("dd.MM.yyyy"), dueDocgroup.DocgroupCl.ClassifName);
            }

            // The state code is always 1, whether or not a card was found; only the document
            // identifier and message reflect that.
            return (1, docRc?.IsnDoc, message);
        }
    }
}
