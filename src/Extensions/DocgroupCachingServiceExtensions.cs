/*
 * Finds the file constraint a document group sets for one file category. It falls back to the
 * constraints of document group "0." when the group has no entry for that category, or its entry
 * sets neither a maximum size nor extensions. The long overload turns a file type code into a
 * category name through GetCategory, then calls the string overload, which reads groups from
 * DocgroupCachingService.
 */
using Briraria.Delo.Platform.Storage.Model;

namespace Briraria.Delo.Platform.Storage.Extensions
{
    using System.Threading;
    using System.Threading.Tasks;

    using Briraria.Delo.Platform.Storage.Services.Caching;

    public static class DocgroupCachingServiceExtensions
    {
        public static async Task<IDgFileConstraint> GetDgFileConstraintAsync(
            this DocgroupCachingService docgroupCachingService,
            string dueDocgroup,
            long refFileType,
            CancellationToken cancellationToken = default)
        {
            var category = GetCategory(refFileType);
            var dgFileConstraint =
                await GetDgFileConstraintAsync(docgroupCachingService, dueDocgroup, category, cancellationToken);
            return dgFileConstraint;
        }

        public static async Task<IDgFileConstraint> GetDgFileConstraintAsync(
            this DocgroupCachingService docgroupCachingService,
            string dueDocgroup,
            string category,
            CancellationToken cancellationToken = default)
        {
            var docgroup = await docgroupCachingService.GetDocgroupAsync(dueDocgroup, cancellationToken);
            var hasValue = docgroup.DgFileConstraintsByCategory.TryGetValue(category, out var constraint);
            // An entry counts as unset only when MaxSize is null and Extensions is also null,
            // empty or whitespace. Either one set is enough to keep it.
            if (!hasValue || (constraint.MaxSize == null && string.IsNullOrWhiteSpace(constraint.Extensions)))
            {
                // берем ограничения масок нулевой группы документов
                var nullDocgroup = await docgroupCachingService.GetDocgroupAsync("0.", cancellationToken);
                return nullDocgroup.DgFileConstraintsByCategory[category];
            }

            return constraint;
        }

        private static string GetCategory(long refFileType)
        {
            // Codes 1 to 5 map to fixed category names; for example, 3 gives "REPLY". Any other
            // code gives null, which is passed on as the category.
            switch (refFileType)
            {
                case 1:
                    return "DOC_RC";
                case 2:
                    return "RESOLUTION";
                case 3:
                    return "REPLY";
                case 4:
                    return "PRJ_RC";
                case 5:
                    return "PRJ_VISA_SIGN";
                default:
                    return null;
            }
        }
    }
}
