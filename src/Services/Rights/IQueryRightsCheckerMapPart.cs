/*
 * Supplies a read-only list of QueryRightsCheckerMapPartItem entries.
 */
using System.Collections.Generic;

namespace Briraria.Delo.Platform.Storage.Services.Rights
{
    public interface IQueryRightsCheckerMapPart
    {
        IReadOnlyList<QueryRightsCheckerMapPartItem> SupportedTypes { get; }
    }

}
