/*
 * Builds the extended-protocol summary for the document registration card that an entity refers
 * to. It resolves the card through the entity's "DocRc" reference and fetches the card's document
 * group from the caching service. It then formats a message from the card's free number, its date
 * and the group's classifier name. When no card is resolved, both the document id and the message
 * come back null, while the state code is still 1.
 */
using System.Linq.Expressions;
using Briraria.Delo.Platform.Storage.Attributes;
using Briraria.Delo.Platform.Storage.Facade;
using Briraria.Delo.Platform.Storage.Extensions.Rights;
using Briraria.Delo.Platform.Storage.Extensions.WhereExpressions;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Delo.Platform.Storage.Services.Caching;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Delo.Platform.Storage.Services.Queries;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Primitives;
using Briraria.Platform.Abstractions.DelayedWriting;
using Briraria.Delo.Platform.Storage.Functions;
using Briraria.Delo.Platform.Storage.Helpers.Archive;
using Briraria.Delo.Platform.Storage.Helpers.InvariantValidation;
using Briraria.Delo.Platform.Storage.Helpers.Rights.DbCommon;
using Briraria.Delo.Platform.Storage.Implementation;
using Briraria.Delo.Platform.Storage.Model.AppCache;
using Briraria.Delo.Platform.Storage.Model.DbView;
using Briraria.Delo.Platform.Storage.Model.Html;
using Briraria.Delo.Platform.Storage.Model.Queries;
using Briraria.Delo.Platform.Storage.Model.Queries.ViewModels;
using Briraria.Delo.Platform.Storage.Model.Statistic;
using Briraria.Delo.Platform.Storage.Model.Wsp;
using Briraria.Delo.Platform.Storage.Services.Permissions;
using Briraria.Delo.Platform.Storage.Services.Queries.Transformations;
using Briraria.Delo.Platform.Storage.SqlExpressions;
using Briraria.Delo.Platform.Storage.SqlExpressions.Verifications;
using Briraria.Platform.AppCache.Model;
using Briraria.Platform.Logging.Abstractions;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.EntityFrameworkCore.TvpOperations;
using GraphQLParser;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore.Query.Internal;

namespace Briraria.Delo.Platform.Storage.Extensions
{
    /// <summary>
    /// Методы расширения для <see cref="DataContextHelperService" />.
    /// </summary>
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
            // The card is looked up through the reference named "DocRc" on the given entity; the
            // result may be null, which the branch below handles.
            var docRc = await dch.GetEntityFromReferenceAsync<IDocRc>(
                "DocRc", entity, ct);

            // Left null when no card is found, so callers receive a null message rather than an
            // empty string.
            string message = null;

            // The group lookup and message formatting run only for a resolved card.
            if (docRc != null)
            {
                // The group is read through the caching service by the card's DueDocgroup key; its
                // result is dereferenced below without a null check.
                var dueDocgroup = await dch.DocgroupCachingService.GetDocgroupAsync(docRc.DueDocgroup, ct);
                // Fills the localized template in order: free number, the card date as two-digit
                // day, two-digit month and four-digit year separated by dots, then the group's
                // classifier name.
                message = string.Format(Model.Localization.ExtProtMessages.EXTPROT_1, docRc.FreeNum, docRc.DocDate.ToString("dd.MM.yyyy"), dueDocgroup.DocgroupCl.ClassifName);
            }

            // The state code is 1 whether or not a card was found; the document id is taken with a
            // null-conditional, so it is null when the card is missing.
            return (1, docRc?.IsnDoc, message);
        }
    }
}
