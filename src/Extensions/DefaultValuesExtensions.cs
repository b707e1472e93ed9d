/*
 * Names the keys of default-value settings and reads them from DefaultValues as typed values.
 * Flags ending in _M are read as booleans, numeric settings as nullable longs and text settings as
 * plain strings. Two settings are cast to enums. Every accessor only forwards the key, so
 * conversion and the handling of missing keys are left to the DefaultValues getters.
 */
namespace Briraria.Delo.Platform.Storage.Extensions
{
    using Briraria.Delo.Platform.Storage.Services.Caching.Model;
    using Briraria.Delo.Platform.Storage.Model;

    public static class DefaultValuesExtensions
    {
        /// <summary>
        /// Each key equals its own identifier through nameof, so renaming a constant also changes
        /// the key that is looked up.
        /// </summary>
        public const string SEND_ISN_LIST_DEP = nameof(SEND_ISN_LIST_DEP);
        public const string SEND_ISN_LIST_ORGANIZ = nameof(SEND_ISN_LIST_ORGANIZ);
        public const string ANNOTAT_M = nameof(ANNOTAT_M);
        public const string CONSISTS_M = nameof(CONSISTS_M);
        public const string DOC_DATE_M = nameof(DOC_DATE_M);
        public const string FREE_NUM_M = nameof(FREE_NUM_M);
        public const string SECURLEVEL_M = nameof(SECURLEVEL_M);
        public const string FILE_M = nameof(FILE_M);
        public const string TERM_EXEC_M = nameof(TERM_EXEC_M);
        public const string ANNOTAT = nameof(ANNOTAT);
        public const string SECURLEVEL = nameof(SECURLEVEL);
        public const string CONSISTS = nameof(CONSISTS);
        public const string NOTE = nameof(NOTE);
        public const string FILE = nameof(FILE);
        public const string TERM_EXEC = nameof(TERM_EXEC);
        public const string TERM_EXEC_TYPE = nameof(TERM_EXEC_TYPE);
        public const string RUBRIC_LIST = nameof(RUBRIC_LIST);
        public const string SECURLEVEL_FILE = nameof(SECURLEVEL_FILE);
        public const string ACCESS_MODE_FILE = nameof(ACCESS_MODE_FILE);
        public const string REF_FILE_ACCESS_LIST = nameof(REF_FILE_ACCESS_LIST);

        /// <summary>
        /// Returns null when the getter finds no number, so callers must handle an absent setting.
        /// </summary>
        public static long? SendIsnListDep(this DefaultValues val)
        {
            return val.GetValueAsNullableLong(SEND_ISN_LIST_DEP);
        }

        public static long? SendIsnListOrganiz(this DefaultValues val)
        {
            return val.GetValueAsNullableLong(SEND_ISN_LIST_ORGANIZ);
        }

        /// <summary>
        /// The _M flags are separate keys from the values they pair with; for example ANNOTAT_M is
        /// read as a bool and ANNOTAT as a string.
        /// </summary>
        public static bool AnnotatM(this DefaultValues val)
        {
            return val.GetValueAsBool(ANNOTAT_M);
        }

        public static bool ConsistsM(this DefaultValues val)
        {
            return val.GetValueAsBool(CONSISTS_M);
        }

        public static bool DocDateM(this DefaultValues val)
        {
            return val.GetValueAsBool(DOC_DATE_M);
        }

        public static bool FreeNumM(this DefaultValues val)
        {
            return val.GetValueAsBool(FREE_NUM_M);
        }

        public static bool SecurlevelM(this DefaultValues val)
        {
            return val.GetValueAsBool(SECURLEVEL_M);
        }

        public static bool FileM(this DefaultValues val)
        {
            return val.GetValueAsBool(FILE_M);
        }

        public static bool TermExecM(this DefaultValues val)
        {
            return val.GetValueAsBool(TERM_EXEC_M);
        }

        public static string Annotat(this DefaultValues val)
        {
            return val.GetValue(ANNOTAT);
        }

        public static long? Securlevel(this DefaultValues val)
        {
            return val.GetValueAsNullableLong(SECURLEVEL);
        }

        /// <summary>
        /// FILE is read as a nullable long, while FILE_M above is read as a boolean.
        /// </summary>
        public static long? File(this DefaultValues val)
        {
            return val.GetValueAsNullableLong(FILE);
        }

        public static string Consists(this DefaultValues val)
        {
            return val.GetValue(CONSISTS);
        }

        public static string Note(this DefaultValues val)
        {
            return val.GetValue(NOTE);
        }

        public static long? TermExec(this DefaultValues val)
        {
            return val.GetValueAsNullableLong(TERM_EXEC);
        }

        public static TermExecType? TermExecType(this DefaultValues val)
        {
            var result = val.GetValueAsNullableLong(TERM_EXEC_TYPE);
            // The stored number is cast directly, so a value with no matching TermExecType member
            // still produces an enum value instead of failing; null stays null.
            return result == null ? null : (TermExecType)result;
        }

        public static long? RubricList(this DefaultValues val)
        {
            return val.GetValueAsNullableLong(RUBRIC_LIST);
        }

        public static long? SecurlevelFile(this DefaultValues val)
        {
            return val.GetValueAsNullableLong(SECURLEVEL_FILE);
        }

        public static FileAccessMode? AccessModeFile(this DefaultValues val)
        {
            var result = val.GetValueAsNullableLong(ACCESS_MODE_FILE);
            // As with TermExecType, any stored number becomes a FileAccessMode without a range
            // check, and a missing value stays null.
            return result == null ? null : (FileAccessMode)result;
        }

        public static long? RefFileAccessList(this DefaultValues val)
        {
            return val.GetValueAsNullableLong(REF_FILE_ACCESS_LIST);
        }
    }
}
