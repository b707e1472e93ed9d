/*
 * Gives typed read and write access to named system parameters. Readers are extension methods on
 * SysParms: each passes one key constant to GetValue, GetValueAsLong, GetValueAsBool or
 * GetValueAsNullableLong. Writers are extension methods on SysParmsHelperService and pass the same
 * key to SetBoolValue, SetStringValue or SetLongValue. A getter and its setter share one key
 * constant, so changing a constant's text moves both to a different stored parameter. The three
 * Check methods read a string parameter as a row of per-stage flags, in which a "1" at position
 * stage minus one marks that stage.
 */
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using System.Diagnostics.CodeAnalysis;

namespace Briraria.Delo.Platform.Storage.Extensions;

/// <summary>
/// Holds no state of its own. Every member either is a key name or forwards to the SysParms or
/// SysParmsHelperService instance it extends, so each call reads or writes through that object.
/// </summary>
public static class SysParmsAndHelperExtensions
{
    /// <summary>
    /// A nameof expression yields the identifier's own text, so the stored key here is "RC_CTRL".
    /// Renaming any nameof-based constant silently changes the parameter key that its getters and
    /// setters look up.
    /// </summary>
    public const string RC_CTRL = nameof(RC_CTRL);
    public const string RC_CTRL_ABS = nameof(RC_CTRL_ABS);
    public const string VS_SELF = nameof(VS_SELF);
    public const string CHANGE_PASS = nameof(CHANGE_PASS);
    public const string PASS_MINLEN = nameof(PASS_MINLEN);
    public const string PASS_ALF = nameof(PASS_ALF);
    public const string PASS_CASE = nameof(PASS_CASE);
    public const string PASS_NUM = nameof(PASS_NUM);
    public const string PASS_SPEC = nameof(PASS_SPEC);
    public const string PASS_LIST = nameof(PASS_LIST);
    public const string PASS_LIST_SUBSTR = nameof(PASS_LIST_SUBSTR);
    public const string PASS_OLD = nameof(PASS_OLD);
    public const string PASS_DATE = nameof(PASS_DATE);
    public const string EDMSNAME = nameof(EDMSNAME);
    public const string CONSTRAIN_DELO_LIST = nameof(CONSTRAIN_DELO_LIST);
    public const string DB_CLOSED = nameof(DB_CLOSED);
    public const string EMAIL_ISN_DELIVERY = nameof(EMAIL_ISN_DELIVERY);
    public const string GATEPATH = nameof(GATEPATH);
    public const string RESOLUTION_REPLY_PROTECTED = nameof(RESOLUTION_REPLY_PROTECTED);
    public const string REPLY_CTRL_RESOLUTION_PROTECTED = nameof(REPLY_CTRL_RESOLUTION_PROTECTED);
    public const string RESOLUTION_REPLY_DELETE_PROTECTED = nameof(RESOLUTION_REPLY_DELETE_PROTECTED);
    public const string RES_PLAN_MORE_PARENT = nameof(RES_PLAN_MORE_PARENT);
    public const string RES_DATE_LESS_PARENT = nameof(RES_DATE_LESS_PARENT);
    public const string PRJ_GROUP_FILE_PROTECTED = nameof(PRJ_GROUP_FILE_PROTECTED);
    public const string PRJ_ALLOW_VISA_FILE_EDIT = nameof(PRJ_ALLOW_VISA_FILE_EDIT);
    public const string PRJ_ALLOW_SIGN_FILE_EDIT = nameof(PRJ_ALLOW_SIGN_FILE_EDIT);
    public const string PRJ_STAGE_VISA_PROTECTED = nameof(PRJ_STAGE_VISA_PROTECTED);
    public const string PRJ_STAGE_SIGN_PROTECTED = nameof(PRJ_STAGE_SIGN_PROTECTED);
    public const string PRJ_REGTODAY_LIMIT = nameof(PRJ_REGTODAY_LIMIT);
    public const string REG_UNIT = nameof(REG_UNIT);
    public const string REG_PERIOD = nameof(REG_PERIOD);
    public const string SEV_ISN_DELIVERY = nameof(SEV_ISN_DELIVERY);
    public const string SEV_ROOT_DIR = nameof(SEV_ROOT_DIR);
    public const string REP_SELF = nameof(REP_SELF);
    public const string MEDO_ISN_DELIVERY = nameof(MEDO_ISN_DELIVERY);
    public const string VIPNET_ISN_DELIVERY = nameof(VIPNET_ISN_DELIVERY);
    public const string INDEXKIND = nameof(INDEXKIND);
    public const string INDEXTIMEOUT = nameof(INDEXTIMEOUT);
    public const string INDEX_URL = nameof(INDEX_URL);
    public const string APPSRV_CRYPTO_ACTIVEX = nameof(APPSRV_CRYPTO_ACTIVEX);
    public const string APPSRV_CRYPTO_INITSTR = nameof(APPSRV_CRYPTO_INITSTR);
    public const string APPSRV_PKI_ACTIVEX = nameof(APPSRV_PKI_ACTIVEX);
    public const string APPSRV_PKI_INITSTR = nameof(APPSRV_PKI_INITSTR);
    public const string CERT_APPSRV_STORES = nameof(CERT_APPSRV_STORES);
    /// <summary>
    /// A literal whose text differs from the identifier, so this parameter is looked up by the
    /// literal text and not by APPLICATION_SERVER.
    /// </summary>
    public const string APPLICATION_SERVER = "СЕРВЕР ПРИЛОЖЕНИЙ";
    /// <summary>
    /// The key includes a dot, so its text comes from this literal and could not be produced by
    /// nameof.
    /// </summary>
    public const string MAIL_EXTENTION_ORDER = "MAIL_EXTENTION.ORDER";
    /// <summary>
    /// From here on, several constants use literals that equal their identifiers, which gives the
    /// same key text nameof would. Changing such a literal changes the key even if the identifier
    /// stays the same.
    /// </summary>
    public const string MAIL_INPUTS = "MAIL_INPUTS";
    public const string MAIL_OUTPUTS = "MAIL_OUTPUTS";
    public const string CONVERTER_USE = "CONVERTER_USE";
    public const string CONVERTER_INPUT_DIR = "CONVERTER_INPUT_DIR";
    public const string CONVERTER_OUTPUT_DIR = "CONVERTER_OUTPUT_DIR";
    public const string CONVERTER_TEMP_DIR = "CONVERTER_TEMP_DIR";
    public const string CONVERTER_OUTPUT_SIZE = "CONVERTER_OUTPUT_SIZE";
    public const string MEDO_DATADIRSTORAGE = "MEDO_DATADIRSTORAGE";
    public const string CONTEXT_SECTIONS_ENABLED = "CONTEXT_SECTIONS_ENABLED";
    public const string EDS_DELETE_DENIED = "EDS_DELETE_DENIED";
    public const string FILE_WITH_EDS_PROTECTED = nameof(FILE_WITH_EDS_PROTECTED);
    public const string VIEWPROT = nameof(VIEWPROT);
    public const string STRONG_USING_EDS_SIGN = nameof(STRONG_USING_EDS_SIGN);
    public const string TECH_ADMIN_TYPE = nameof(TECH_ADMIN_TYPE);
    public const string UNIQ_RUBRIC_CL = nameof(UNIQ_RUBRIC_CL);
    public const string EPP_ISN_DELIVERY = "EPP_ISN_DELIVERY";
    public const string EPVV_ISN_DELIVERY = "EPVV_ISN_DELIVERY";
    public const string STREAM_SCAN_URL = "STREAM_SCAN_URL";
    public const string ALLOWED_EXTERNAL_AUTH = nameof(ALLOWED_EXTERNAL_AUTH);
    public const string PRJ_VERSION_PROTECTED = nameof(PRJ_VERSION_PROTECTED);
    public const string PRJ_VISA_PROTECTED = nameof(PRJ_VISA_PROTECTED);
    public const string PRJ_STAGE_FILE_PROTECTED = nameof(PRJ_STAGE_FILE_PROTECTED);
    public const string PRJ_BLOCK_DELETED_NUMBERS = nameof(PRJ_BLOCK_DELETED_NUMBERS);
    public const string PRJ_RC_SECURLEVEL_CONSIDER = nameof(PRJ_RC_SECURLEVEL_CONSIDER);
    public const string REG_CHECK_EDIT = nameof(REG_CHECK_EDIT);
    public const string APP_SHEDULER = "APP_SHEDULER";
    public const string USER_EDIT_AUDIT = nameof(USER_EDIT_AUDIT);
    public const string SAVEFORMAT = nameof(SAVEFORMAT);
    public const string MAX_LOGIN_ATTEMPTS = nameof(MAX_LOGIN_ATTEMPTS);
    public const string ELNPATH = nameof(ELNPATH);
    public const string STREAMSCAN_FUNCTIONS = nameof(STREAMSCAN_FUNCTIONS);
    public const string PRJ_VS_DATE_PROTECTED = nameof(PRJ_VS_DATE_PROTECTED);
    public const string PRJ_VS_DATE_EXCEPT_DEPT = nameof(PRJ_VS_DATE_EXCEPT_DEPT);
    public const string PRJ_VS_DATE_PROTECTED_PAST_DAYS = nameof(PRJ_VS_DATE_PROTECTED_PAST_DAYS);

    /// <summary>
    /// Returns false when the stage-flag string is null, empty or whitespace, and Substring is
    /// never reached in that case. Otherwise it takes the one character at index stage minus one.
    /// With the value "0101", stage 2 reads index 1, gets "1" and returns true, while stage 3 reads
    /// "0" and returns false. A null or zero stage converts to 0, which gives index -1. That index,
    /// or a stage beyond the string's length, makes Substring throw ArgumentOutOfRangeException.
    /// The parameter is fetched twice, once for the emptiness test and once for the lookup.
    /// </summary>
    public static bool CheckPrjStageFileProtected(this SysParms param, long? prjStage)
        => !string.IsNullOrWhiteSpace(param.PrjStageFileProtected()) && param.PrjStageFileProtected()!.Substring(Convert.ToInt32(prjStage) - 1, 1) == "1";

    /// <summary>
    /// Uses the same flag-string rule and edge cases as CheckPrjStageFileProtected, but reads
    /// PRJ_STAGE_VISA_PROTECTED.
    /// </summary>
    public static bool CheckPrjStageVisaProtected(this SysParms param, long? prjStage)
        => !string.IsNullOrWhiteSpace(param.PrjStageVisaProtected()) && param.PrjStageVisaProtected()!.Substring(Convert.ToInt32(prjStage) - 1, 1) == "1";

    /// <summary>
    /// Uses the same flag-string rule and edge cases as CheckPrjStageFileProtected, but reads
    /// PRJ_STAGE_SIGN_PROTECTED.
    /// </summary>
    public static bool CheckPrjStageSignProtected(this SysParms param, long? prjStage)
        => !string.IsNullOrWhiteSpace(param.PrjStageSignProtected()) && param.PrjStageSignProtected()!.Substring(Convert.ToInt32(prjStage) - 1, 1) == "1";

    /// <summary>
    /// Numeric readers like this one return a plain long from GetValueAsLong. Unlike the
    /// GetValueAsNullableLong readers further down, their result type cannot signal a missing
    /// value.
    /// </summary>
    public static long RcControlRule(this SysParms param) => param.GetValueAsLong(RC_CTRL);

    public static long RcAbsoluteControl(this SysParms param) => param.GetValueAsLong(RC_CTRL_ABS);

    /// <summary>
    /// Flag readers like this one turn the stored value into bool through GetValueAsBool. Its
    /// setter counterpart, where one exists, writes back through SetBoolValue under the same key.
    /// </summary>
    public static bool SelfVisaSign(this SysParms param) => param.GetValueAsBool(VS_SELF);

    public static bool ChangePass(this SysParms param) => param.GetValueAsBool(CHANGE_PASS);

    public static long PassMinlen(this SysParms param) => param.GetValueAsLong(PASS_MINLEN);

    public static long PassAlf(this SysParms param) => param.GetValueAsLong(PASS_ALF);

    public static bool PassCase(this SysParms param) => param.GetValueAsBool(PASS_CASE);

    public static long PassNum(this SysParms param) => param.GetValueAsLong(PASS_NUM);

    public static long PassSpec(this SysParms param) => param.GetValueAsLong(PASS_SPEC);

    public static bool PassList(this SysParms param) => param.GetValueAsBool(PASS_LIST);

    public static bool PassListSubstr(this SysParms param) => param.GetValueAsBool(PASS_LIST_SUBSTR);

    public static long PassOld(this SysParms param) => param.GetValueAsLong(PASS_OLD);

    public static long PassDate(this SysParms param) => param.GetValueAsLong(PASS_DATE);

    /// <summary>
    /// Returns the raw GetValue result under a non-nullable string type. Language and Theme below,
    /// by contrast, substitute "" for null.
    /// </summary>
    public static string EdmsName(this SysParms param) => param.GetValue(EDMSNAME);

    public static bool ConstrainDeloList(this SysParms param) => param.GetValueAsBool(CONSTRAIN_DELO_LIST);

    public static long DbClosed(this SysParms param) => param.GetValueAsLong(DB_CLOSED);

    public static long EMailIsnDelivery(this SysParms param) => param.GetValueAsLong(EMAIL_ISN_DELIVERY);

    public static string GatePath(this SysParms param) => param.GetValue(GATEPATH);

    public static bool ResolutionReplyProtected(this SysParms param) => param.GetValueAsBool(RESOLUTION_REPLY_PROTECTED);

    public static bool ReplyCtrlResolutionProtected(this SysParms param) => param.GetValueAsBool(REPLY_CTRL_RESOLUTION_PROTECTED);

    public static bool ResolutionReplyDeleteProtected(this SysParms param) => param.GetValueAsBool(RESOLUTION_REPLY_DELETE_PROTECTED);

    public static bool ResPlanMoreParent(this SysParms param) => param.GetValueAsBool(RES_PLAN_MORE_PARENT);

    public static bool ResDateLessParent(this SysParms param) => param.GetValueAsBool(RES_DATE_LESS_PARENT);

    /// <summary>
    /// Supplies the flag string that CheckPrjStageFileProtected indexes by stage. Read it directly
    /// only when the whole string is needed.
    /// </summary>
    public static string? PrjStageFileProtected(this SysParms param) => param.GetValue(PRJ_STAGE_FILE_PROTECTED);

    /// <summary>
    /// Read as nullable long, and SetPrjGroupFileProtected writes a long? back. A null result can
    /// therefore pass through a read and write round trip unchanged.
    /// </summary>
    public static long? PrjGroupFileProtected(this SysParms param) => param.GetValueAsNullableLong(PRJ_GROUP_FILE_PROTECTED);

    public static long? PrjAllowVisaFileEdit(this SysParms param) => param.GetValueAsNullableLong(PRJ_ALLOW_VISA_FILE_EDIT);

    public static long? PrjAllowSignFileEdit(this SysParms param) => param.GetValueAsNullableLong(PRJ_ALLOW_SIGN_FILE_EDIT);

    /// <summary>
    /// Supplies the flag string used by CheckPrjStageVisaProtected.
    /// </summary>
    public static string? PrjStageVisaProtected(this SysParms param) => param.GetValue(PRJ_STAGE_VISA_PROTECTED);

    public static bool PrjVersionProtected(this SysParms param) => param.GetValueAsBool(PRJ_VERSION_PROTECTED);

    /// <summary>
    /// Supplies the flag string used by CheckPrjStageSignProtected.
    /// </summary>
    public static string? PrjStageSignProtected(this SysParms param) => param.GetValue(PRJ_STAGE_SIGN_PROTECTED);

    /// <summary>
    /// Reads the PRJ_REGTODAY_LIMIT key as a raw string, so callers parse it themselves.
    /// SetPrjRegLimit writes the same key.
    /// </summary>
    public static string? PrjRegLimit(this SysParms param) => param.GetValue(PRJ_REGTODAY_LIMIT);

    public static bool PrjVisaProtected(this SysParms param) => param.GetValueAsBool(PRJ_VISA_PROTECTED);

    public static bool PrjBlockDeletedNumbers(this SysParms param) => param.GetValueAsBool(PRJ_BLOCK_DELETED_NUMBERS);

    public static long RegUnit(this SysParms param) => param.GetValueAsLong(REG_UNIT);

    public static long RegPeriod(this SysParms param) => param.GetValueAsLong(REG_PERIOD);

    public static bool RegCheckEdit(this SysParms param) => param.GetValueAsBool(REG_CHECK_EDIT);

    /// <summary>
    /// The delivery settings are read as nullable longs, except EppIsnDelivery, which returns the
    /// raw string.
    /// </summary>
    public static long? SevIsnDelivery(this SysParms param) => param.GetValueAsNullableLong(SEV_ISN_DELIVERY);

    public static string? SevRootDir(this SysParms param) => param.GetValue(SEV_ROOT_DIR);

    public static bool RepSelf(this SysParms param) => param.GetValueAsBool(REP_SELF);

    public static long? MedoIsnDelivery(this SysParms param) => param.GetValueAsNullableLong(MEDO_ISN_DELIVERY);

    public static long? VipnetIsnDelivery(this SysParms param) => param.GetValueAsNullableLong(VIPNET_ISN_DELIVERY);

    /// <summary>
    /// The index settings mix string and nullable-long readers. IndexTimeout is the only numeric
    /// one, and the other two return text as stored.
    /// </summary>
    public static string? IndexKind(this SysParms param) => param.GetValue(INDEXKIND);

    public static long? IndexTimeout(this SysParms param) => param.GetValueAsNullableLong(INDEXTIMEOUT);

    public static string? IndexUrl(this SysParms param) => param.GetValue(INDEX_URL);

    public static string? AppsrvCryptoActiveX(this SysParms param) => param.GetValue(APPSRV_CRYPTO_ACTIVEX);

    public static string? AppsrvCryptoInitstr(this SysParms param) => param.GetValue(APPSRV_CRYPTO_INITSTR);

    public static string? AppsrvPkiActiveX(this SysParms param) => param.GetValue(APPSRV_PKI_ACTIVEX);

    public static string? AppsrvPkiInitstr(this SysParms param) => param.GetValue(APPSRV_PKI_INITSTR);

    public static string? CertAppsrvStores(this SysParms param) => param.GetValue(CERT_APPSRV_STORES);

    public static string? ApplicationServer(this SysParms param) => param.GetValue(APPLICATION_SERVER);

    public static string? MailExtensionOrder(this SysParms param) => param.GetValue(MAIL_EXTENTION_ORDER);

    public static string? MailInputs(this SysParms param) => param.GetValue(MAIL_INPUTS);

    public static string? MailOutputs(this SysParms param) => param.GetValue(MAIL_OUTPUTS);

    /// <summary>
    /// ConverterUse is the only converter setting read as a bool. The directory settings stay
    /// strings, and the output size is read as a plain long.
    /// </summary>
    public static bool ConverterUse(this SysParms param) => param.GetValueAsBool(CONVERTER_USE);

    public static string? ConverterInputDir(this SysParms param) => param.GetValue(CONVERTER_INPUT_DIR);

    public static string? ConverterOutputDir(this SysParms param) => param.GetValue(CONVERTER_OUTPUT_DIR);

    public static string? ConverterTempDir(this SysParms param) => param.GetValue(CONVERTER_TEMP_DIR);

    public static long ConverterOutputSize(this SysParms param) => param.GetValueAsLong(CONVERTER_OUTPUT_SIZE);

    public static string? MedoDataDirStorage(this SysParms param) => param.GetValue(MEDO_DATADIRSTORAGE);
    
    /// <summary>
    /// Returned as the raw string rather than through GetValueAsBool, so the caller decides how to
    /// interpret the stored text.
    /// </summary>
    public static string? ContextSectionsEnabled(this SysParms param) => param.GetValue(CONTEXT_SECTIONS_ENABLED);
    
    public static bool EdsDeleteDenied(this SysParms param) => param.GetValueAsBool(EDS_DELETE_DENIED);

    public static bool FileWithEdsProtected(this SysParms param) => param.GetValueAsBool(FILE_WITH_EDS_PROTECTED);

    public static string? Viewprot(this SysParms param) => param.GetValue(VIEWPROT);

    public static bool StrongUsingEdsSign(this SysParms param) => param.GetValueAsBool(STRONG_USING_EDS_SIGN);

    public static long TechAdminType(this SysParms param) => param.GetValueAsLong(TECH_ADMIN_TYPE);

    public static bool UniqRubricCl(this SysParms param) => param.GetValueAsBool(UNIQ_RUBRIC_CL);

    public static long MaxLoginAttempts(this SysParms param) => param.GetValueAsLong(MAX_LOGIN_ATTEMPTS);

    /// <summary>
    /// The first setter in the class. It extends SysParmsHelperService, not SysParms, so writes go
    /// through a different object than reads. It stores the flag through SetBoolValue under the key
    /// that UniqRubricCl reads.
    /// </summary>
    public static void SetUniqRubricCl(this SysParmsHelperService param, bool value) => param.SetBoolValue(UNIQ_RUBRIC_CL, value);

    /// <summary>
    /// Returned as a raw string, unlike the nullable-long delivery readers that sit next to it.
    /// </summary>
    public static string? EppIsnDelivery(this SysParms param) => param.GetValue(EPP_ISN_DELIVERY);

    public static long? EpvvIsnDelivery(this SysParms param) => param.GetValueAsNullableLong(EPVV_ISN_DELIVERY);

    public static string? StreamScanUrl(this SysParms param) => param.GetValue(STREAM_SCAN_URL);

    public static string? AllowedExternalAuth(this SysParms param) => param.GetValue(ALLOWED_EXTERNAL_AUTH);

    public static bool PrjRcSecurlevelConsider(this SysParms param) => param.GetValueAsBool(PRJ_RC_SECURLEVEL_CONSIDER);

    /// <summary>
    /// The reader for the key that SetStreamscanFunctions writes.
    /// </summary>
    public static bool StreamscanFunctions(this SysParms param) => param.GetValueAsBool(STREAMSCAN_FUNCTIONS);

    public static void SetStreamscanFunctions(this SysParmsHelperService param, bool value) => param.SetBoolValue(STREAMSCAN_FUNCTIONS, value);

    public static void SetSelfVisaSign(this SysParmsHelperService param, bool value) => param.SetBoolValue(VS_SELF, value);
    
    public static void SetChangePass(this SysParmsHelperService param, bool value) => param.SetBoolValue(CHANGE_PASS, value);

    public static void SetPassList(this SysParmsHelperService param, bool value) => param.SetBoolValue(PASS_LIST, value);

    public static void SetResolutionReplyProtected(this SysParmsHelperService param, bool value) => param.SetBoolValue(RESOLUTION_REPLY_PROTECTED, value);

    public static void SetReplyCtrlResolutionProtected(this SysParmsHelperService param, bool value) => param.SetBoolValue(REPLY_CTRL_RESOLUTION_PROTECTED, value);

    public static void SetResolutionReplyDeleteProtected(this SysParmsHelperService param, bool value) => param.SetBoolValue(RESOLUTION_REPLY_DELETE_PROTECTED, value);

    public static void SetResPlanMoreParent(this SysParmsHelperService param, bool value) => param.SetBoolValue(RES_PLAN_MORE_PARENT, value);

    public static void SetResDateLessParent(this SysParmsHelperService param, bool value) => param.SetBoolValue(RES_DATE_LESS_PARENT, value);

    /// <summary>
    /// Writes the per-stage flag string, in which position n minus one holds the flag for stage n.
    /// Only the character "1" is treated as set by CheckPrjStageFileProtected, and a string shorter
    /// than the highest stage checked makes that check throw.
    /// </summary>
    public static void SetPrjStageFileProtected(this SysParmsHelperService param, string? value) => param.SetStringValue(PRJ_STAGE_FILE_PROTECTED, value);

    /// <summary>
    /// Takes long?, so a null can be passed through to SetLongValue for this key.
    /// </summary>
    public static void SetPrjGroupFileProtected(this SysParmsHelperService param, long? value) => param.SetLongValue(PRJ_GROUP_FILE_PROTECTED, value);

    public static void SetPrjAllowVisaFileEdit(this SysParmsHelperService param, long? value) => param.SetLongValue(PRJ_ALLOW_VISA_FILE_EDIT, value);

    public static void SetPrjAllowSignFileEdit(this SysParmsHelperService param, long? value) => param.SetLongValue(PRJ_ALLOW_SIGN_FILE_EDIT, value);

    public static void SetPrjVersionProtected(this SysParmsHelperService param, bool value) => param.SetBoolValue(PRJ_VERSION_PROTECTED, value);

    /// <summary>
    /// Stores the text read by PrjRegLimit under PRJ_REGTODAY_LIMIT.
    /// </summary>
    public static void SetPrjRegLimit(this SysParmsHelperService param, string? value) => param.SetStringValue(PRJ_REGTODAY_LIMIT, value);

    public static void SetPrjVisaProtected(this SysParmsHelperService param, bool value) => param.SetBoolValue(PRJ_VISA_PROTECTED, value);

    public static void SetPrjBlockDeletedNumbers(this SysParmsHelperService param, bool value) => param.SetBoolValue(PRJ_BLOCK_DELETED_NUMBERS, value);

    public static void SetRepSelf(this SysParmsHelperService param, bool value) => param.SetBoolValue(REP_SELF, value);

    public static void SetFileWithEdsProtected(this SysParmsHelperService param, bool value) => param.SetBoolValue(FILE_WITH_EDS_PROTECTED, value);

    /// <summary>
    /// The key literal keeps the APP_SHEDULER spelling, and the method names copy it.
    /// </summary>
    public static bool AppSheduler(this SysParms param) => param.GetValueAsBool(APP_SHEDULER);

    public static void SetAppSheduler(this SysParmsHelperService param, bool value) => param.SetBoolValue(APP_SHEDULER, value);

    /// <summary>
    /// Uses a literal key that has no constant in this class. When GetValue yields null, the result
    /// becomes an empty string, so callers never receive null.
    /// </summary>
    public static string Language(this SysParms param) => param.GetValue("LANGUAGE") ?? "";

    /// <summary>
    /// DisallowNull tells nullable analysis that callers must not pass null, even though the
    /// parameter is declared string?. This is a compile-time warning only, and the call goes to
    /// SetStringValue unchanged.
    /// </summary>
    public static void SetLanguage(this SysParmsHelperService param, [DisallowNull] string? value) => param.SetStringValue("LANGUAGE", value);

    /// <summary>
    /// Has the same null-to-empty rule as Language, under the literal key "THEME".
    /// </summary>
    public static string Theme(this SysParms param) => param.GetValue("THEME") ?? "";

    /// <summary>
    /// Has no DisallowNull, so nullable analysis lets callers pass null through to SetStringValue.
    /// </summary>
    public static void SetTheme(this SysParmsHelperService param, string? value) => param.SetStringValue("THEME", value);

    /// <summary>
    /// Writes the key that TechAdminType reads as a plain long, while this setter accepts null.
    /// </summary>
    public static void SetTechAdminType(this SysParmsHelperService param, long? value) => param.SetLongValue(TECH_ADMIN_TYPE, value);

    /// <summary>
    /// The SaveFormat pair works on SysParmsHelperService for both reading and writing. Unlike the
    /// other readers, it has no SysParms getter.
    /// </summary>
    public static void SetSaveFormat(this SysParmsHelperService param, long? value) => param.SetLongValue(SAVEFORMAT, value);

    /// <summary>
    /// Reads through GetValueAsNullableLong on the helper service itself, which shows that
    /// SysParmsHelperService exposes this reader as well.
    /// </summary>
    public static long? GetSaveFormat(this SysParmsHelperService param) => param.GetValueAsNullableLong(SAVEFORMAT);

    /// <summary>
    /// This flag reader is followed by two nullable-long readers for PRJ_VS_DATE_EXCEPT_DEPT and
    /// PRJ_VS_DATE_PROTECTED_PAST_DAYS.
    /// </summary>
    public static bool PrjVsDateProtected(this SysParms param) => param.GetValueAsBool(PRJ_VS_DATE_PROTECTED);

    /// <summary>
    /// A null result passes straight through from GetValueAsNullableLong, and no default is
    /// substituted here.
    /// </summary>
    public static long? PrjVsDateExceptDept(this SysParms param) => param.GetValueAsNullableLong(PRJ_VS_DATE_EXCEPT_DEPT);

    /// <summary>
    /// The method name is shorter than its key. It reads PRJ_VS_DATE_PROTECTED_PAST_DAYS, not a
    /// separate past-days key.
    /// </summary>
    public static long? PrjVsDatePastDays(this SysParms param) => param.GetValueAsNullableLong(PRJ_VS_DATE_PROTECTED_PAST_DAYS);
}
