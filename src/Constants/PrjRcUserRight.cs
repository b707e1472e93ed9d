/*
 * Holds PrjRc user right names as string constants, so callers compare right names without writing
 * literals.
 */
namespace Briraria.Delo.Platform.Storage.Constants
{
    public static class PrjRcUserRight
    {
        /// <summary>
        /// nameof makes each value equal to its member name, so CanRead is "CanRead". Renaming a
        /// member also changes its string.
        /// </summary>
        public const string CanRead = nameof(CanRead);
        public const string CanFullyRead = nameof(CanFullyRead);
        public const string CanWork = nameof(CanWork);
        public const string CanManageFiles = nameof(CanManageFiles);
        public const string CanManageExec = nameof(CanManageExec);
        public const string CanManageEndorse = nameof(CanManageEndorse);
        public const string CanManageSign = nameof(CanManageSign);
        public const string CanManageProcess = nameof(CanManageProcess);
    }
}
