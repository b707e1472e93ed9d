/*
 * Two internal property holders: one pairs an allow flag with a count, the other pairs a
 * business-logic exception with a current count.
 */
using Briraria.Platform.Storage.Exceptions;

namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    internal class CustomArgumentAllowedToChangeResolution
    {
        public bool IsAllow { get; set; }

        public int Count { get; set; }
    }

    internal class CustomArgumentAllowedToChangeResolutionInner
    {
        public BusinessLogicException Ex { get; set; }

        public int CurrentCount { get; set; }
    }
}
