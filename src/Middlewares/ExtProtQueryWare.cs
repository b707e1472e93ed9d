/*
 * Query middleware that writes view or search entries to the external protocol around each query.
 * InvokeAsync takes the operation kind from the DeloContext, runs the rest of the pipeline, then
 * calls WriteAsync with no message on success or with the exception message on failure. View kinds
 * log the first returned entity, or a failed view tagged with the element type's object number.
 * Query kinds log the query text built from the EF debug view. Single Query and View operations
 * flush immediately, while batch kinds do not flush here.
 */
using Briraria.Delo.Abstractions.ExtProt;
using Briraria.Delo.Platform.Storage.Constants;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Services.Caching;
using Briraria.Delo.Platform.Storage.Services.Prot;
using Briraria.Platform.Middleware;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore.Query.Internal;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Middlewares
{
    public class ExtProtQueryWare<T> : IMiddleware<QueryContext<T>>
    {
        private readonly ExtProtHelperService _extProtHelper;
        private readonly BrirariaObjectCachingService _brirariaObjectCachingService;

        public ExtProtQueryWare(ExtProtHelperService extProtHelper, BrirariaObjectCachingService brirariaObjectCachingService)
        {
            _extProtHelper = extProtHelper;
            _brirariaObjectCachingService = brirariaObjectCachingService;
        }

        /// <summary>
        /// Removes each CRLF together with the indentation after it, joining the multi-line debug
        /// expression into a single line.
        /// </summary>
        private static readonly Regex DebugViewReplace = new Regex(@"\r\n[ ]+", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Returns empty for any source that isn't an EF EntityQueryable. Otherwise it returns the
        /// one-line expression text with the .AsNoTracking() calls removed.
        /// </summary>
        private static string GetOperDesc(QueryContext<T> context)
        {
            if (context.Source is EntityQueryable<T> entities)
            {
                return DebugViewReplace.Replace(entities.DebugView.Expression, "").Replace(".AsNoTracking()", "");
            }

            return string.Empty;
        }

        private async Task WriteAsync(QueryContext<T> context, bool isView, string errorMessage)
        {
            if (isView)
            {
                IKeyedEntity entity = null;

                // Only the first element of the result is logged. For List<T> the cast throws if T
                // does not implement IKeyedEntity. For List<object>, a first item that isn't keyed
                // is simply skipped.
                if (context.Result is List<T> list)
                {
                    entity = (IKeyedEntity)list.FirstOrDefault();
                }
                else if (context.Result is List<object> objectsList &&
                         objectsList.FirstOrDefault() is IKeyedEntity firstOrDefault)
                {
                    entity = firstOrDefault;
                }

                if (entity != null)
                {
                    await _extProtHelper.WriteAsync(entity, ExtProtOperation.View, errorMessage, null, false, context.CancellationToken);
                }
                else if (!string.IsNullOrEmpty(errorMessage))
                {
                    long type = 0;
                    var brirariaObjects = await _brirariaObjectCachingService.GetOrAddAsync(context.CancellationToken);
                    if (brirariaObjects.BrirariaObjectsByType.TryGetValue(context.Source.ElementType,
                            out var mdBrirariaObjects))
                    {
                        type = mdBrirariaObjects.IsnBrirariaObjects.Value;
                    }
                    _extProtHelper.FailView(type, null, null, null, null, null, errorMessage);
                }
            }
            else
            {
                if (string.IsNullOrEmpty(errorMessage))
                {
                    _extProtHelper.Search(GetOperDesc(context));
                }
                else
                {
                    _extProtHelper.FailSearch(errorMessage, GetOperDesc(context));
                }
            }
        }

        public async Task InvokeAsync(QueryContext<T> context, Delegate<QueryContext<T>> next)
        {
            var deloContext = context.GetDeloContext();

            // needWriteView is set for all four query and view kinds, and isView only for the two
            // view kinds. Any other kind, for example None or Mutation, skips logging.
            bool needWriteView = false, isView = false;

            if (deloContext.ExtProtOperationType == ExtProtOperationType.Query ||
                deloContext.ExtProtOperationType == ExtProtOperationType.QueryBatch)
            {
                needWriteView = true;
            }
            else if (deloContext.ExtProtOperationType == ExtProtOperationType.View ||
                     deloContext.ExtProtOperationType == ExtProtOperationType.ViewBatch)
            {
                needWriteView = true;
                isView = true;
            }

            try
            {
                await next.Invoke(context);
            }
            catch (System.Exception e)
            {
                if (needWriteView)
                {
                    await WriteAsync(context, isView, e.Message);
                    // Only single Query and View operations flush here. QueryBatch and ViewBatch
                    // write entries without flushing.
                    if (deloContext.ExtProtOperationType == ExtProtOperationType.Query ||
                        deloContext.ExtProtOperationType == ExtProtOperationType.View)
                    {
                        _extProtHelper.Flush();
                    }
                }

                throw;
            }

            if (needWriteView)
            {
                await WriteAsync(context, isView, null);
                if (deloContext.ExtProtOperationType == ExtProtOperationType.Query ||
                    deloContext.ExtProtOperationType == ExtProtOperationType.View)
                {
                    _extProtHelper.Flush();
                }
            }
        }
    }
}
