/*
 * Finds a corner stamp image among the document templates and returns it as a stream. The search
 * falls through three stages: templates tied to the department's Duty, then a template described
 * by the parent department's classifier name, then one described by the document group's
 * classifier name. The chosen template's file contents are wrapped by StreamWrapHelperService.
 * When nothing matches, an empty MemoryStream is returned. The outcome is logged either way.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Delo.Platform.Storage.Services.Blob;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Threading;

namespace Briraria.Delo.Platform.Storage.Preview
{
    public class StampLoader
    {
        private readonly DataContextHelperService _dataContextHelper;

        private readonly ILogger _logger;
        private readonly StreamWrapHelperService _streamWrapHelper;

        public StampLoader(DataContextHelperService dataContextHelper, StreamWrapHelperService streamWrapHelper, ILogger<StampLoader> logger)
        {
            _dataContextHelper = dataContextHelper;
            _streamWrapHelper = streamWrapHelper;
            _logger = logger;
        }

        /// <inheritdoc cref="GetStampAsync"/>
        [Obsolete("Используйте метод GetStampAsync")]
        public async Task<Stream> LoadStampAsync(string due, string documentsGroup, MiddlewareContextBase context)
            => await GetStampAsync(due, documentsGroup, context);

        /// <summary>
        /// Добавляет штамп в поток
        /// </summary>
        /// <param name="due">Подразделение для поиска штампа</param>
        /// <remarks>
        /// Если штамп не найден, то в поток добавляется пустой файл
        /// </remarks>
        public async Task<Stream> GetStampAsync(string due, string documentsGroup, MiddlewareContextBase context)
        {
            IDocTemplates stampTemplate = null;
            IDepartment department = null;

            //Поиск штампа
            if (!string.IsNullOrEmpty(due))
            {
                // A missing department leaves department null, which skips both the Duty search
                // and the parent search, so only the document group stage remains.
                var departmentFromCacheWrap = await _dataContextHelper.DepartmentCachingService.GetDepartmentAsync(due);
                department = departmentFromCacheWrap.Dep;

                if (department is not null)
                {
                    // The database prefilter keeps names starting with stamp_corner_ and
                    // descriptions starting with Duty; for Duty ABC it matches ABC, ABC #post and
                    // also ABCD, which the exact checks below narrow.
                    var condition = department.Duty + "%";
                    var candidates = await _dataContextHelper.DataContext.DocTemplates.Where(p =>
                        EF.Functions.Like(p.NameTemplate, "stamp_corner_%") &&
                        EF.Functions.Like(p.Description, condition)).AsNoTracking().ToListAsync(context.CancellationToken);

                    // Among .png candidates, one whose trimmed description ends with #post wins
                    // when the remaining text equals Duty ignoring case; e.g. "ABC #post" gives
                    // ABC. A later match overwrites an earlier one, so the last match is kept.
                    foreach (var candidate in candidates.Where(x => x.NameTemplate.EndsWith(".png", StringComparison.OrdinalIgnoreCase)))
                    {
                        if (candidate.Description.Trim().EndsWith("#post", StringComparison.OrdinalIgnoreCase))
                        {
                            var dg = candidate.Description[..^"#post".Length].Trim();
                            if (string.Equals(department.Duty, dg, StringComparison.OrdinalIgnoreCase))
                            {
                                stampTemplate = candidate;
                            }
                        }
                    }

                    // Without a #post match, the first candidate whose whole description equals
                    // Duty ignoring case is taken; this fallback does not check for .png.
                    stampTemplate ??= candidates.FirstOrDefault(w => string.Equals(department.Duty, w.Description, StringComparison.OrdinalIgnoreCase));
                }
            }

            //Поиск штампа по из вышестоящего отдела
            if (stampTemplate == null && department != null)
            {
                // Only the immediate parent is tried, and only when GetParentDue returns one. Its
                // ClassifName is matched against Description by the private overload, without the
                // #post or .png rules.
                var parentDue = IdentityHelper.GetParentDue(department.Due);
                var departmentLink = parentDue != null
                    ? await _dataContextHelper.GetDepartmentLinkFromDepartmentAsync(parentDue, context.CancellationToken)
                    : null;

                if (departmentLink != null)
                {
                    stampTemplate = await GetStampAsync(departmentLink.ClassifName, context.CancellationToken);
                }
            }

            // This stage also runs when due is empty or no department was found.
            if (stampTemplate == null)
            {
                var group = await _dataContextHelper.GetDocgroupAsync(documentsGroup, context.CancellationToken);
                if (group != null)
                {
                    stampTemplate = await GetStampAsync(group.DocgroupCl.ClassifName, context.CancellationToken);
                }
            }

            // Получаем штамп в стрим
            Stream stampImage = stampTemplate != null
                ? await _streamWrapHelper.WrapAsync(stampTemplate.Filecontents, context)
                : new MemoryStream();

            // The caller always gets a stream; an empty MemoryStream means no stamp was found.
            if (stampTemplate != null)
                _logger.LogInformation(
                    "Загрузка штампа: подходящий штамп найден: {stampTemplate.NameTemplate}. Штамп загружен в MemoryStream",
                    stampTemplate.NameTemplate);
            else
                _logger.LogInformation(
                    "Загрузка штампа: нет подходящего штампа. Штамп не загружен в MemoryStream");

            return stampImage;
        }

        /// <summary>
        /// Returns the first template whose name starts with stamp_corner_ and whose Description
        /// equals name as the database compares it, or null when there is none.
        /// </summary>
        private async Task<IDocTemplates> GetStampAsync(string name, CancellationToken token = default) =>
            await _dataContextHelper.DataContext.DocTemplates
                .Where(p =>
                    EF.Functions.Like(p.NameTemplate, "stamp_corner_%") &&
                    p.Description == name)
                .AsNoTracking()
                .FirstOrDefaultAsync(token);
    }
}
