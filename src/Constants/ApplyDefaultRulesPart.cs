/*
 * Internal enum based on long: All is zero, Properties one, Tables two.
 */
namespace Briraria.Delo.Platform.Storage.Constants
{
    internal enum ApplyDefaultRulesPart : long
    {
        All = 0,

        Properties = 1,

        Tables = 2
    }
}
