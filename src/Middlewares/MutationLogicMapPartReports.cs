/*
 * Registers ReportsMutationLogic as the logic type for every type in its SupportedTypes list. The
 * selector ignores its argument and returns the same type each time.
 */
using System.Collections.Generic;
using Briraria.Delo.Platform.Storage.Services.Logic;
using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.Middlewares
{
    public class MutationLogicMapPartReports : IMutationLogicMapPart
    {
        public IReadOnlyList<MutationLogicMapPartItem> SupportedTypes => _supportedTypes;

        private static readonly List<MutationLogicMapPartItem> _supportedTypes = new()
        {
            new MutationLogicMapPartItem(
                obj => typeof(ReportsMutationLogic),
                ReportsMutationLogic.SupportedTypes
            )
        };
    }
}
