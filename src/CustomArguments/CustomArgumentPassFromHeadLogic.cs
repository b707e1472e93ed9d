/*
 * An internal holder, set only during initialization, of a set of keyed entities and a SplitLogic
 * flag.
 */
using System.Collections.Generic;
using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    internal class CustomArgumentPassFromHeadLogic
    {
        public HashSet<IKeyedEntity> ProcessedEntities { get; init; }

        public bool SplitLogic { get; init; }
    }
}
