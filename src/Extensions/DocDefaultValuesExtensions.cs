/*
 * Gives typed, named access to entries of a DocDefaultValues object, each found by a string key.
 * Every key is a public const, so callers and accessors share one spelling. Each accessor is a
 * one-line extension method that passes its key to one of three DocDefaultValues readers:
 * GetValueAsNullableLong, GetValueAsBool or GetValue. Enum-typed entries then have the nullable
 * long cast to MarkKind? or ControlState?. AllMandatoryRules gathers all ten keys ending in _M,
 * plus FILE_M, into one set.
 */
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;

namespace Briraria.Delo.Platform.Storage.Extensions
{
    using System.Collections.Generic;

    /// <summary>
    /// Holds no instance state, only the key constants and the AllMandatoryRules set, so every
    /// accessor reads straight from the DocDefaultValues passed in on each call.
    /// </summary>
    public static class DocDefaultValuesExtensions
    {
        /// <summary>
        /// Built as a HashSet but exposed as IEnumerable&lt;string&gt;, so this type offers callers
        /// only enumeration. Three entries are literals whose text equals ANNOTAT_M, CONSISTS_M and
        /// TERM_EXEC_M, so the set holds eleven distinct keys either way. FILE_M has no constant
        /// here. The referenced names are const, so static initialization order does not affect the
        /// set.
        /// </summary>
        public static readonly IEnumerable<string> AllMandatoryRules = new HashSet<string>
        {
            "ANNOTAT_M",
            "CONSISTS_M",
            CORRESP_M,
            DOCSIGN_M,
            DOCWHO_M,
            ISN_DELIVERY_M,
            ISN_PERSON_EXE_M,
            SND_M,
            "TERM_EXEC_M",
            "FILE_M",
            RUB_M
        };

        /// <summary>
        /// Each key's value is exactly its constant's name. Being const, these values are compiled
        /// into calling assemblies, so changing one requires those callers to be rebuilt.
        /// </summary>
        public const string JOURNAL_ISN_NOMENC = "JOURNAL_ISN_NOMENC";
        public const string JOURNAL_NOMENC_PARM = "JOURNAL_NOMENC_PARM";
        public const string SEND_MARKSEND = "SEND_MARKSEND";
        public const string SEND_OUTER_MARKSEND = "SEND_OUTER_MARKSEND";
        public const string SEND_ISN_DELIVERY = "SEND_ISN_DELIVERY";
        public const string FORWARD_WHO_W = "FORWARD_WHO_W";
        public const string FORWARD_WHO_EMPTY_W = "FORWARD_WHO_EMPTY_W";
        public const string FORWARD_WHERE_REDIRECTION_W = "FORWARD_WHERE_REDIRECTION_W";
        public const string FORWARD_WHO_REDIRECTION_W = "FORWARD_WHO_REDIRECTION_W";
        public const string JOURNAL_ISN_NOMENC_W = "JOURNAL_ISN_NOMENC_W";
        public const string JOURNAL_NOMENC_PARM_W = "JOURNAL_NOMENC_PARM_W";
        public const string ISN_CARD_REG_W = "ISN_CARD_REG_W";
        public const string CONTROL_STATE = "CONTROL_STATE";
        public const string SPECIMEN = "SPECIMEN";
        public const string ISN_DELIVERY = "ISN_DELIVERY";
        public const string WHO_ISN_LIST = "WHO_ISN_LIST";
        public const string SIGN_ISN_LIST = "SIGN_ISN_LIST";
        public const string EXE_ISN_LIST = "EXE_ISN_LIST";
        public const string JOURNAL_ISN_LIST = "JOURNAL_ISN_LIST";
        public const string JOURNAL_PARM = "JOURNAL_PARM";
        public const string SEND_DEP_PARM = "SEND_DEP_PARM";
        public const string TERM_EXEC_W = "TERM_EXEC_W";
        public const string FORWARD_ISN_LIST_DEP_W = "FORWARD_ISN_LIST_DEP_W";
        public const string FORWARD_SIGN_W = "FORWARD_SIGN_W";
        public const string FORWARD_EXEC_W = "FORWARD_EXEC_W";
        public const string JOURNAL_ISN_LIST_W = "JOURNAL_ISN_LIST_W";
        public const string JOURNAL_FROM_WHO_W = "JOURNAL_FROM_WHO_W";
        public const string JOURNAL_WHO_EMPTY_W = "JOURNAL_WHO_EMPTY_W";
        public const string JOURNAL_WHERE_REDIRECTION_W = "JOURNAL_WHERE_REDIRECTION_W";
        public const string JOURNAL_WHO_REDIRECTION_W = "JOURNAL_WHO_REDIRECTION_W";
        public const string JOURNAL_FROM_FORWARD_W = "JOURNAL_FROM_FORWARD_W";
        public const string JOURNAL_PARM_W = "JOURNAL_PARM_W";
        public const string ISN_CARD_REG_FORWARD_W = "ISN_CARD_REG_FORWARD_W";
        public const string ISN_CARD_REG_CURR_W = "ISN_CARD_REG_CURR_W";
        public const string ISN_CABINET_REG_CURR_W = "ISN_CABINET_REG_CURR_W";
        public const string CARD_ISN_W = "CARD_ISN_W";
        public const string CARD_WHO_W = "CARD_WHO_W";
        public const string CARD_SIGN_W = "CARD_SIGN_W";
        public const string CARD_EXEC_W = "CARD_EXEC_W";
        public const string CARD_VISA_W = "CARD_VISA_W";
        /// <summary>
        /// Seven of these _M keys are referenced by name in AllMandatoryRules. ANNOTAT_M,
        /// CONSISTS_M and TERM_EXEC_M are repeated there as literals, so renaming any of those
        /// three must be done in both places.
        /// </summary>
        public const string ISN_DELIVERY_M = "ISN_DELIVERY_M";
        public const string CORRESP_M = "CORRESP_M";
        public const string DOCSIGN_M = "DOCSIGN_M";
        public const string DOCWHO_M = "DOCWHO_M";
        public const string ISN_PERSON_EXE_M = "ISN_PERSON_EXE_M";
        public const string SND_M = "SND_M";
        public const string RUB_M = "RUB_M";
        public const string ANNOTAT_M = "ANNOTAT_M";
        public const string CONSISTS_M = "CONSISTS_M";
        public const string TERM_EXEC_M = "TERM_EXEC_M";
        public const string FOLDER2_DEST_W = "FOLDER2_DEST_W";
        public const string FOLDER6_DEST_W = "FOLDER6_DEST_W";

        /// <summary>
        /// Each accessor returns its reader's result unchanged apart from the enum casts. The
        /// reader chosen fixes the type: GetValueAsNullableLong gives long?, GetValueAsBool gives
        /// bool and GetValue gives string.
        /// </summary>
        public static long? JournalIsnNomenc(this DocDefaultValues val) => val.GetValueAsNullableLong(JOURNAL_ISN_NOMENC);
        /// <summary>
        /// Casting long? to MarkKind? keeps null as null. C# does not check that a number is a
        /// defined member, so an unknown code such as 99 comes back as (MarkKind)99 instead of
        /// failing.
        /// </summary>
        public static MarkKind? JournalNomencParm(this DocDefaultValues val) => (MarkKind?) val.GetValueAsNullableLong(JOURNAL_NOMENC_PARM);
        /// <summary>
        /// Flags return plain bool, so through these methods a missing entry cannot be told apart
        /// from false. What GetValueAsBool does for a missing key decides the answer.
        /// </summary>
        public static bool SendMarksend(this DocDefaultValues val) => val.GetValueAsBool(SEND_MARKSEND);
        public static bool SendOuterMarkSend(this DocDefaultValues val) => val.GetValueAsBool(SEND_OUTER_MARKSEND);
        public static long? SendIsnDelivery(this DocDefaultValues val) => val.GetValueAsNullableLong(SEND_ISN_DELIVERY);
        public static bool ForwardWhoW(this DocDefaultValues val) => val.GetValueAsBool(FORWARD_WHO_W);
        /// <summary>
        /// ForwardWhoW is read as bool, but ForwardWhoEmptyW and both redirection keys are read as
        /// long?. Keys sharing a prefix do not share a type.
        /// </summary>
        public static long? ForwardWhoEmptyW(this DocDefaultValues val) => val.GetValueAsNullableLong(FORWARD_WHO_EMPTY_W);
        public static long? ForwardWhereRedirectionW(this DocDefaultValues val) => val.GetValueAsNullableLong(FORWARD_WHERE_REDIRECTION_W);
        public static long? ForwardWhoRedirectionW(this DocDefaultValues val) => val.GetValueAsNullableLong(FORWARD_WHO_REDIRECTION_W);
        public static long? JournalIsnNomencW(this DocDefaultValues val) => val.GetValueAsNullableLong(JOURNAL_ISN_NOMENC_W);
        public static MarkKind? JournalNomencParmW(this DocDefaultValues val) => (MarkKind?)val.GetValueAsNullableLong(JOURNAL_NOMENC_PARM_W);
        /// <summary>
        /// This is the same unchecked cast, here into ControlState?. In the cast, ControlState
        /// names the enum type, not this method.
        /// </summary>
        public static ControlState? ControlState(this DocDefaultValues val) => (ControlState?)val.GetValueAsNullableLong(CONTROL_STATE);
        /// <summary>
        /// Only this accessor returns the raw string from GetValue, with no conversion.
        /// </summary>
        public static string Specimen(this DocDefaultValues val) => val.GetValue(SPECIMEN);
        public static long? IsnDelivery(this DocDefaultValues val) => val.GetValueAsNullableLong(ISN_DELIVERY);
        public static long? WhoIsnList(this DocDefaultValues val) => val.GetValueAsNullableLong(WHO_ISN_LIST);
        public static long? SignIsnList(this DocDefaultValues val) => val.GetValueAsNullableLong(SIGN_ISN_LIST);
        public static long? ExeIsnList(this DocDefaultValues val) => val.GetValueAsNullableLong(EXE_ISN_LIST);
        public static long? JournalIsnList(this DocDefaultValues val) => val.GetValueAsNullableLong(JOURNAL_ISN_LIST);
        /// <summary>
        /// JournalParm, SendDepParm and the other _PARM accessors all cast to the same MarkKind?
        /// enum.
        /// </summary>
        public static MarkKind? JournalParm(this DocDefaultValues val) => (MarkKind?)val.GetValueAsNullableLong(JOURNAL_PARM);
        public static MarkKind? SendDepParm(this DocDefaultValues val) => (MarkKind?)val.GetValueAsNullableLong(SEND_DEP_PARM);
        public static long? TermExecW(this DocDefaultValues val) => val.GetValueAsNullableLong(TERM_EXEC_W);
        public static long? ForwardIsnListDepW(this DocDefaultValues val) => val.GetValueAsNullableLong(FORWARD_ISN_LIST_DEP_W);
        public static bool ForwardSignW(this DocDefaultValues val) => val.GetValueAsBool(FORWARD_SIGN_W);
        public static bool ForwardExecW(this DocDefaultValues val) => val.GetValueAsBool(FORWARD_EXEC_W);
        public static long? JournalIsnListW(this DocDefaultValues val) => val.GetValueAsNullableLong(JOURNAL_ISN_LIST_W);
        public static bool JournalFromWhoW(this DocDefaultValues val) => val.GetValueAsBool(JOURNAL_FROM_WHO_W);
        public static long? JournalWhoEmptyW(this DocDefaultValues val) => val.GetValueAsNullableLong(JOURNAL_WHO_EMPTY_W);
        public static long? JournalWhereRedirectionW(this DocDefaultValues val) => val.GetValueAsNullableLong(JOURNAL_WHERE_REDIRECTION_W);
        public static long? JournalWhoRedirectionW(this DocDefaultValues val) => val.GetValueAsNullableLong(JOURNAL_WHO_REDIRECTION_W);
        public static bool JournalFromForwardW(this DocDefaultValues val) => val.GetValueAsBool(JOURNAL_FROM_FORWARD_W);
        public static MarkKind? JournalParmW(this DocDefaultValues val) => (MarkKind?)val.GetValueAsNullableLong(JOURNAL_PARM_W);
        /// <summary>
        /// ISN_CARD_REG_FORWARD_W and ISN_CARD_REG_CURR_W are read as bool, while ISN_CARD_REG_W
        /// below is read as long?.
        /// </summary>
        public static bool IsnCardRegForwardW(this DocDefaultValues val) => val.GetValueAsBool(ISN_CARD_REG_FORWARD_W);
        public static bool IsnCardRegCurrW(this DocDefaultValues val) => val.GetValueAsBool(ISN_CARD_REG_CURR_W);
        public static long? IsnCardRegW(this DocDefaultValues val) => val.GetValueAsNullableLong(ISN_CARD_REG_W);
        public static bool IsnCabinetRegCurrW(this DocDefaultValues val) => val.GetValueAsBool(ISN_CABINET_REG_CURR_W);
        public static long? CardIsnW(this DocDefaultValues val) => val.GetValueAsNullableLong(CARD_ISN_W);
        public static bool CardWhoW(this DocDefaultValues val) => val.GetValueAsBool(CARD_WHO_W);
        public static bool CardSignW(this DocDefaultValues val) => val.GetValueAsBool(CARD_SIGN_W);
        public static bool CardExecW(this DocDefaultValues val) => val.GetValueAsBool(CARD_EXEC_W);
        public static bool CardVisaW(this DocDefaultValues val) => val.GetValueAsBool(CARD_VISA_W);
        /// <summary>
        /// All _M accessors read booleans. ANNOTAT_M, CONSISTS_M, TERM_EXEC_M and FILE_M are in
        /// AllMandatoryRules but have no accessor in this class.
        /// </summary>
        public static bool CorrespM(this DocDefaultValues val) => val.GetValueAsBool(CORRESP_M);
        public static bool DocSignM(this DocDefaultValues val) => val.GetValueAsBool(DOCSIGN_M);
        public static bool DocWhoM(this DocDefaultValues val) => val.GetValueAsBool(DOCWHO_M);
        public static bool IsnDeliveryM(this DocDefaultValues val) => val.GetValueAsBool(ISN_DELIVERY_M);
        public static bool IsnPersonExeM(this DocDefaultValues val) => val.GetValueAsBool(ISN_PERSON_EXE_M);
        public static bool SndM(this DocDefaultValues val) => val.GetValueAsBool(SND_M);
        public static bool RubM(this DocDefaultValues val) => val.GetValueAsBool(RUB_M);
        /// <summary>
        /// These are the accessors for the two FOLDER keys declared after the _M block.
        /// </summary>
        public static bool Folder2DestW(this DocDefaultValues val) => val.GetValueAsBool(FOLDER2_DEST_W);
        public static bool Folder6DestW(this DocDefaultValues val) => val.GetValueAsBool(FOLDER6_DEST_W);
    }
}
