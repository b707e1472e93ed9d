/*
 * Computes execution due dates and looks up resolution templates and departments. The two date
 * methods read a term length and term type and map the type to a calendar period and an
 * end-of-term rule. The term comes either from a document group's default values or from the
 * closest organization entry whose due is a prefix of the given one. The shared calendar from
 * GetCalendarAsync then computes the date. The template methods keep templates whose DepartmentDue
 * is a prefix of the given due, which defaults to the root "0.", and split them by KindTemplate
 * into resource and non-resource ones.
 */
using System.Text.RegularExpressions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Extensions
{
    /// <summary>
    /// Методы по изменению дат
    /// </summary>
    public static partial class DataContextHelperServiceExtensions
    {
        /// <summary>
        /// Получить дату срока исполнения по вид документ.
        /// </summary>
        /// <param name="dbHelper">Помошник в работе с бд.</param>
        /// <param name="dueDocgroup">Дюи документного справочника.</param>
        /// <param name="sourceDate">Исходная дата для расчета срока.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Дата.</returns>
        public static async Task<DateTime?> GetDateByDocgroup(
            this DataContextHelperService dbHelper,
            string dueDocgroup,
            DateTime sourceDate,
            CancellationToken cancellationToken = default)
        {
            var docgroup = await dbHelper.GetDocgroupAsync(dueDocgroup, cancellationToken);
            var defaultValues = docgroup.DocDefaultValues;

            // Both the term length and its type must be set. If either is missing there is no term
            // to compute, so null is returned instead of a date.
            if (!defaultValues.TermExec().HasValue || !defaultValues.TermExecType().HasValue)
            {
                return null;
            }

            var calendar = await dbHelper.GetCalendarAsync(cancellationToken);
            // Only WorkingTerm counts working days; every other type counts calendar days.
            var periodType = defaultValues.TermExecType().Value ==
                             TermExecType.WorkingTerm
                ? PeriodType.WorkingDay
                : PeriodType.Day;


            // EndDayBefore maps to ending on the previous working day and EndHoliday to the next
            // working day. Any other type, WorkingTerm included, ends on the computed day itself.
            FinishTermOn finishOn = defaultValues.TermExecType()!.Value switch
            {
                TermExecType.EndDayBefore => FinishTermOn.FinishTermAtPrevWorkingDay,
                TermExecType.EndHoliday => FinishTermOn.FinishTermAtNextWorkingDay,
                _ => FinishTermOn.FinishTermAtCurDay
            };

            // The term counts from the start of sourceDate. Unlike GetDateByOrganiz, a zero term
            // is not rejected here and is passed on to CalculateTerm.
            return calendar.CalculateTerm(
                sourceDate,
                defaultValues.TermExec()!.Value,
                periodType,
                StartTermOn.BeginCurDay,
                finishOn);
        }

        /// <summary>
        /// Получить дату срока исполнения по справочник организаций.
        /// </summary>
        /// <param name="dbHelper">Помошник в работе с бд.</param>
        /// <param name="dueOrganiz">Строка Due кода корреспонден организации.</param>
        /// <param name="sourceDate">Исходная дата для расчета срока.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Дата.</returns>
        public static async Task<DateTime?> GetDateByOrganiz(
            this DataContextHelperService dbHelper,
            string dueOrganiz,
            DateTime sourceDate,
            CancellationToken cancellationToken = default)
        {
            // This finds the organization itself or its nearest ancestor with a term set. For
            // dueOrganiz "0.12.5.", the entries "0.", "0.12." and "0.12.5." all match, and the
            // descending sort puts the longest matching due first.
            var organiz = await dbHelper.DataContext.OrganizCls.AsNoTracking()
                .Where(p => p.TermExec != null && EF.Functions.Like(dueOrganiz, p.Due + "%"))
                .OrderByDescending(p => p.Due)
                .FirstOrDefaultAsync(cancellationToken);

            if (organiz is null)
            {
                return null;
            }

            // Only null terms are filtered in the query. A nearest entry with term 0 or no term
            // type therefore ends the lookup with null, even when a farther ancestor has a usable
            // term.
            if (!organiz.TermExec.HasValue || organiz.TermExec == 0 || !organiz.TermExecType.HasValue)
            {
                return null;
            }

            var periodType = organiz.TermExecType!.Value ==
                             TermExecType.WorkingTerm
                ? PeriodType.WorkingDay
                : PeriodType.Day;

            FinishTermOn finishOn = organiz.TermExecType.Value switch
            {
                TermExecType.EndDayBefore => FinishTermOn.FinishTermAtPrevWorkingDay,
                TermExecType.EndHoliday => FinishTermOn.FinishTermAtNextWorkingDay,
                _ => FinishTermOn.FinishTermAtCurDay
            };

            // The calendar is fetched only after a usable term has been found.
            var calendar = await dbHelper.GetCalendarAsync(cancellationToken);
            return calendar.CalculateTerm(
                sourceDate,
                organiz.TermExec.Value,
                periodType,
                StartTermOn.BeginCurDay,
                finishOn);
        }

        /// <summary>
        /// Получить должности для ИО подразделения.
        /// </summary>
        /// <param name="right">Право.</param>
        /// <param name="dbHelper">Помошник в работе с бд.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Список должностей.</returns>
        public static async Task<IEnumerable<IDepartment>> GetDepartmentForChief(
            this Helpers.Rights.AbsoluteRightBase right,
            DataContextHelperService dbHelper,
            CancellationToken cancellationToken = default)
        {
            // The executor id argument is optional. When it is empty, the child department queries
            // below are not restricted by executor.
            string? executorIdArgumentValue = right.GetArgumentValue(new ExecutorIdArgument().Name);
            var departments = await right.GetDepartments(dbHelper, cancellationToken);

            var leads = new List<IDepartment>();
            // Fixed due prefix: departments outside it are dropped from the result.
            var celaSlPS = "02.03.03.";
            foreach (var department in departments)
            {
                // A department whose DueExt equals the prefix exactly is taken as is, without a
                // further query.
                if (department.DueExt == celaSlPS)
                {
                    leads.Add(department);
                }
                else if (department.DueExt?.StartsWith(celaSlPS) == true)
                {
                    // For a department below the prefix, the right is queried again with a filter
                    // on that department's node. That query's result replaces the department
                    // itself in the list.
                    var departmentFilter = Helpers.Rights.Arguments.DepartmentFilter.ById(department.IsnNode);
                    var executorsFilter = new Helpers.Rights.Arguments.ExecutorFilter()
                    {
                        ExecutorIds = string.IsNullOrWhiteSpace(executorIdArgumentValue)
                            ? null
                            : [executorIdArgumentValue]
                    };

                    leads.AddRange(await right.GetDepartments(departmentFilter, executorsFilter, dbHelper,
                        cancellationToken));
                }
            }

            // The per-department queries can return the same department more than once; Distinct
            // removes these duplicates using IDepartment's default equality.
            return leads.Distinct();
        }

        /// <summary>
        /// Получить документный шаблон резолюции.
        /// </summary>
        /// <param name="dbHelper">Помошник в работе с бд.</param>
        /// <param name="name">Наименование.</param>
        /// <param name="due">Дюи.</param>
        /// <param name="isResource">Ресурс</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Документный шаблон резолюции.</returns>
        public static async Task<IDocTemplates?> GetDocTemplateResolutionAsync(
            this DataContextHelperService dbHelper,
            string name,
            string? due,
            bool isResource = false,
            CancellationToken cancellationToken = default)
        {
            // A null due falls back to the root "0.", which matches templates bound to the root
            // department.
            due ??= "0.";
            return await dbHelper
                .DataContext.DocTemplates.AsNoTracking()
                .Where(x => x.NameTemplate == name)
                .Where(x => EF.Functions.Like(due, x.DepartmentDue + "%"))
                .Where(x => (isResource
                    ? x.KindTemplate != 0
                    : x.KindTemplate == 0))
                .OrderByDescending(x => x.DepartmentDue)
                .FirstOrDefaultAsync(cancellationToken);
        }

        /// <summary>
        /// Получить документы шаблоны.
        /// </summary>
        /// <param name="dbHelper">Помошник в работе с бд.</param>
        /// <param name="categoryName">Имя категории.</param>
        /// <param name="due">Дюи.</param>
        /// <param name="isResource">Ресурс</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Документная шаблон резолюции.</returns>
        public static async Task<List<IDocTemplates>> GetDocTemplatesForResolutionAsync(
            this DataContextHelperService dbHelper,
            string categoryName,
            string? due,
            bool isResource = false,
            CancellationToken cancellationToken = default)
        {
            // The bool result of TryGetShortName is ignored, and categoryShortName is used as
            // returned.
            Helpers.Constants.DocTemplateCategories.TryGetShortName(categoryName, out var categoryShortName);
            var categoryFilter = Helpers.Constants.DocTemplateCategories.ConvertNameToDueFilter(categoryName);
            due ??= "0.";

            // A name matches if it starts with the category filter or is exactly one character
            // followed by the short name.
            var rowList = await dbHelper.DataContext.DocTemplates.AsNoTracking()
                .Where(x => x.NameTemplate.StartsWith(categoryFilter)
                    || (x.NameTemplate.EndsWith(categoryShortName) && x.NameTemplate.Length == (categoryShortName.Length + 1)))
                .Where(x => EF.Functions.Like(due, x.DepartmentDue + "%"))
                .ToListAsync(cancellationToken);

            // The resource split is applied in memory after loading: resource templates have a
            // nonzero KindTemplate.
            var filtered = rowList.Where(x => (isResource
                ? x.KindTemplate != 0
                : x.KindTemplate == 0));

            var result = new List<IDocTemplates>();

            foreach (var docTemplate in filtered)
            {
                // Takes the text after the first digit-and-dot pair as the bare template name, and
                // strips a leading dot left over. If there is no match, the value is an empty
                // string.
                var onlyTemplateName = Regex.Match(docTemplate.NameTemplate, @"(?<=\d\.)(.*)").Groups[1].Value;
                if (onlyTemplateName.StartsWith('.'))
                {
                    onlyTemplateName = onlyTemplateName![1..];
                }

                // Ensures due ends with a dot before it is used in the pattern below.
                due = due.EndsWith('.') ? due : due + '.';
                // The department key is the text that follows due within DepartmentDue plus a
                // trailing dot. If the pattern does not match, it is an empty string.
                var onlyTemplateDue = Regex.Match(docTemplate.DepartmentDue + ".", @$"{due}(((\d+)*\.?)+)").Groups[1].Value;
                // A template is skipped when an already kept one has the same bare name and
                // department key. The query has no ordering, so which duplicate survives follows
                // the order the rows are returned in.
                if (!result.Any(x => Regex.Match(x.NameTemplate, @"(?<=\d\.)(.*)").Groups[1].Value == onlyTemplateName &&
                    Regex.Match(x.DepartmentDue + ".", @$"{due}(((\d+)*\.?)+)").Groups[1].Value == onlyTemplateDue))
                {
                    result.Add(docTemplate);
                }
            }

            // An empty list is returned when no template matches.
            return result;
        }
    }
}
