/*
 * Reads project default settings from a PrjDefaultValues by key. Each string constant holds its
 * own name, and each typed accessor passes that key to the value's bool getter or nullable-long
 * getter. The _M keys are read as booleans, the list keys as nullable longs, and the CAN_ keys as
 * longs in which a null becomes 0. AllMandatoryRules collects ten _M rule names: five come from
 * these constants and five are literal strings.
 */
using System.Collections.Generic;

using Briraria.Delo.Platform.Storage.Services.Caching.Model;

namespace Briraria.Delo.Platform.Storage.Extensions
{
    /// <summary>
    /// Extensions for <see cref="Briraria.Delo.Platform.Storage.Services.Caching.Model.PrjDefaultValues"/> model object.
    /// </summary>
    public static class PrjDefaultValuesExtensions
    {
        /// <summary>
        /// nameof makes each value the constant's own identifier, e.g. PSND_M holds "PSND_M", so
        /// renaming a constant also renames the key it reads.
        /// </summary>
        public const string ISN_PERSON_EXE_M = nameof(ISN_PERSON_EXE_M);
        public const string PSND_M = nameof(PSND_M);
        public const string SIGN_ISN_LIST_M = nameof(SIGN_ISN_LIST_M);
        public const string VISA_ISN_LIST_M = nameof(VISA_ISN_LIST_M);
        public const string PRUB_M = nameof(PRUB_M);

        public const string PRJ_EXEC_LIST = nameof(PRJ_EXEC_LIST);
        public const string SIGN_ISN_LIST = nameof(SIGN_ISN_LIST);
        public const string SIGN_OUTER_ISN_LIST = nameof(SIGN_OUTER_ISN_LIST);
        public const string VISA_ISN_LIST = nameof(VISA_ISN_LIST);
        public const string VISA_OUTER_ISN_LIST = nameof(VISA_OUTER_ISN_LIST);

        public const string CAN_MANAGE_EXEC = nameof(CAN_MANAGE_EXEC);
        public const string CAN_WORK_WITH_PRJ = nameof(CAN_WORK_WITH_PRJ);
        public const string CAN_WORK_WITH_FILES = nameof(CAN_WORK_WITH_FILES);
        public const string CAN_MANAGE_APPROVAL = nameof(CAN_MANAGE_APPROVAL);

        /// <summary>
        /// nameof(PSND_M) gives the same text as PSND_M, so entries written with nameof and entries
        /// written as literals compare alike; the HashSet keeps each name once.
        /// </summary>
        public static readonly IEnumerable<string> AllMandatoryRules = new HashSet<string>
        {
            "ANNOTAT_M",
            "CONSISTS_M",
            nameof(PSND_M),
            nameof(SIGN_ISN_LIST_M),
            "TERM_EXEC_M",
            "FREE_NUM_M",
            nameof(ISN_PERSON_EXE_M),
            nameof(VISA_ISN_LIST_M),
            "FILE_M",
            nameof(PRUB_M)
        };

        public static bool IsnPersonExeM(this PrjDefaultValues val) => val.GetValueAsBool(ISN_PERSON_EXE_M);
        public static bool PsndM(this PrjDefaultValues val) => val.GetValueAsBool(PSND_M);
        public static bool SignIsnListM(this PrjDefaultValues val) => val.GetValueAsBool(SIGN_ISN_LIST_M);
        public static bool VisaIsnListM(this PrjDefaultValues val) => val.GetValueAsBool(VISA_ISN_LIST_M);
        public static bool PrubM(this PrjDefaultValues val) => val.GetValueAsBool(PRUB_M);

        /// <summary>
        /// A null from the getter is passed through unchanged, unlike the CAN_ accessors below.
        /// </summary>
        public static long? PrjExecList(this PrjDefaultValues val) => val.GetValueAsNullableLong(PRJ_EXEC_LIST);
        public static long? SignIsnList(this PrjDefaultValues val) => val.GetValueAsNullableLong(SIGN_ISN_LIST);
        public static long? SignOuterIsnList(this PrjDefaultValues val) => val.GetValueAsNullableLong(SIGN_OUTER_ISN_LIST);
        public static long? VisaIsnList(this PrjDefaultValues val) => val.GetValueAsNullableLong(VISA_ISN_LIST);
        public static long? VisaOuterIsnList(this PrjDefaultValues val) => val.GetValueAsNullableLong(VISA_OUTER_ISN_LIST);

        /// <summary>
        /// GetValueOrDefault turns a null from the getter into 0, so callers can't tell a null from
        /// a stored 0.
        /// </summary>
        public static long CanManageExec(this PrjDefaultValues val) => val.GetValueAsNullableLong(CAN_MANAGE_EXEC).GetValueOrDefault();
        public static long CanWorkWithPrj(this PrjDefaultValues val) => val.GetValueAsNullableLong(CAN_WORK_WITH_PRJ).GetValueOrDefault();
        public static long CanWorkWithFiles(this PrjDefaultValues val) => val.GetValueAsNullableLong(CAN_WORK_WITH_FILES).GetValueOrDefault();
        public static long CanManageApproval(this PrjDefaultValues val) => val.GetValueAsNullableLong(CAN_MANAGE_APPROVAL).GetValueOrDefault();
    }
}
