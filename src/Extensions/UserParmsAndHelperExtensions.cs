using System.Diagnostics.CodeAnalysis;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Delo.Platform.Storage.Services;

namespace Briraria.Delo.Platform.Storage.Extensions
{
    /// <summary>
    /// Extension getters read user settings from UserParms by code, and setters write them through
    /// UserParmsHelperService; each getter pairs with the constant of the same name.
    /// </summary>
    public static class UserParmsAndHelperExtensions
    {
        ///<summary>
        ///Варианты обратной отметки РС (0-нет, 1-взять из подписанного ДЛ, 2-ДЛ как у РС исходящего, 3-ДЛ как у РС входящего)
        ///</summary>
        public const string RS_INNER_DEFAULT_ORIG = "RS_INNER_DEFAULT_ORIG";

        ///<summary>
        ///Флажок: Автоматически ставить дату отправки при регистрации РС
        ///</summary>
        public const string RS_INNER_FILL_SEND_DATE = "RS_INNER_FILL_SEND_DATE";

        ///<summary>
        ///Код параметра в таблице валидации isn_mark_doc
        ///</summary>
        public const string MARKDOC = "MARKDOC";

        ///<summary>
        ///Код параметра в таблице валидации kind_markdoc
        ///</summary>
        public const string MARKDOCKND = "MARKDOCKND";

        ///<summary>
        ///Код параметра в таблице валидации kind_markdoc
        ///</summary>
        public const string MARKDOCKND1 = "MARKDOCKND1";

        ///<summary>
        ///Откладывать регистрационную информацию до соответствующих действий в Реестре / Таблице учета
        ///</summary>
        public const string GPD_FLAG = "GPD_FLAG";

        /// <summary>
        /// Автоподгрузка файла при первом действии подготовки проекта
        /// </summary>
        public const string FIRST_PRJEXEC_FROM_PREV = "FIRST_PRJEXEC_FROM_PREV";

        /// <summary>
        /// Resolution settings read as flags or raw strings; their meaning lives in the code that
        /// consumes them.
        /// </summary>
        public const string PARENT_RESOLUTION_TEXT = "PARENT_RESOLUTION_TEXT";
        public const string RESOLUTION_AUTHOR = "RESOLUTION_AUTHOR";
        public const string PLAN_DATE_PARENT = "PLAN_DATE_PARENT";

        /// <summary>
        /// RESOLUTION_CONTROL_STATE and RESOLUTION_CONTROLLER are returned as raw strings, while
        /// SEND_ORDER_TO is read as a number.
        /// </summary>
        public const string RESOLUTION_CONTROL_STATE = "RESOLUTION_CONTROL_STATE";
        public const string RESOLUTION_CONTROLLER = "RESOLUTION_CONTROLLER";
        public const string SEND_ORDER_TO = "SEND_ORDER_TO";

        /// <summary>
        /// These codes back both a getter and, for the SHOW_PRJ ones, a setter; renaming a value
        /// changes which stored setting is read and written.
        /// </summary>
        public const string RESOLUTION_CICLE = "RESOLUTION_CICLE";
        public const string SHOW_PRJ_FILE_VERSIONS = "SHOW_PRJ_FILE_VERSIONS";
        public const string SHOW_PRJ_VISA_FILES = "SHOW_PRJ_VISA_FILES";
        public const string SHOW_PRJ_SIGN_FILES = "SHOW_PRJ_SIGN_FILES";
        public const string ADDR_WHOUM = "ADDR_WHOUM";
        public const string CORR_SIGN = "CORR_SIGN";

        /// <summary>
        /// Автоматически ставить дату отправки при регистрации РС (исходящий) «RS_OUTER_FILL_SEND_DATE»
        /// </summary>
        public const string RS_OUTER_FILL_SEND_DATE = "RS_OUTER_FILL_SEND_DATE";

        /// <summary>
        /// Тип отправки для РС (исходящий) «RS_OUTER_DEFAULT_SENDING_TYPE»
        /// </summary>
        public const string RS_OUTER_DEFAULT_SENDING_TYPE = "RS_OUTER_DEFAULT_SENDING_TYPE";

        /// <summary>
        /// Тип доставки для РС (исходящий) «RS_OUTER_DEFAULT_DELIVERY»
        /// </summary>
        public const string RS_OUTER_DEFAULT_DELIVERY = "RS_OUTER_DEFAULT_DELIVERY";

        /// <summary>
        /// AUTOLOAD_TO_EXEC_CURR_CAB and SCRATCH_RESOL are the only ones here besides the display
        /// flags that also get setters below.
        /// </summary>
        public const string AUTOLOAD_TO_EXEC_CURR_CAB = "AUTOLOAD_TO_EXEC_CURR_CAB";
        public const string SCRATCH_RESOL = "SCRATCH_RESOL";
        public const string CLASSIF_WEB_SUGGESTION = "CLASSIF_WEB_SUGGESTION";

        /// <summary>
        /// Read back as a raw string with no default.
        /// </summary>
        public const string CATEGORY = "CATEGORY";

        /// <summary>
        /// Название активного объекта (ActiveX, web-сокет) криптоплагина.
        /// </summary>
        public const string WEB_CRYPTO_ACTIVEX = "WEB_CRYPTO_ACTIVEX";

        /// <summary>
        /// Название активного объекта (ActiveX, web-сокет) PKI-плагина.
        /// </summary>
        public const string WEB_PKI_ACTIVEX = "WEB_PKI_ACTIVEX";

        /// <summary>
        /// Инициализационная строка криптоплагина для web-приложения.
        /// </summary>
        public const string WEB_CRYPTO_INITSTR = "WEB_CRYPTO_INITSTR";

        /// <summary>
        /// Инициализационная строка PKI-плагина для web-приложения.
        /// </summary>
        public const string WEB_PKI_INITSTR = "WEB_PKI_INITSTR";

        /// <summary>
        /// Название активного объекта (ActiveX, web-сокет) криптоплагина.
        /// </summary>
        public const string CRYPTO_ACTIVEX = "CRYPTO_ACTIVEX";

        /// <summary>
        /// Объект, инициализующий работу криптоплагина.
        /// </summary>
        public const string CRYPTO_INITSTR = "CRYPTO_INITSTR";

        /// <summary>
        /// Название активного объекта (ActiveX, web-сокет) PKI-плагина.
        /// </summary>
        public const string PKI_ACTIVEX = "PKI_ACTIVEX";

        /// <summary>
        /// Объект, инициализующий работу PKI-плагина.
        /// </summary>
        public const string PKI_INITSTR = "PKI_INITSTR";
        /// <summary>
        /// Read back as a raw string with no parsing.
        /// </summary>
        public const string ANCUD = "ANCUD";

        /// <summary>
        /// Has both a getter and a setter below, stored as a bool.
        /// </summary>
        public const string WEB_EDS_VERIFY_ON_SERVER = "WEB_EDS_VERIFY_ON_SERVER";

        /// <summary>
        /// Системные хранилища сертификатов в пользовательском профиле (левый список).
        ///
        /// "MyOwn=SPC,Conceptual=SPC,MyOwn=CMERCRL,PKD,FClass,POIK,ABAR,Получатели"
        ///
        /// Здесь содержатся все системные хранилища сертификатов.
        ///
        /// Формат значения тот же: список кодов хранилищ, пары "код_системного_хранилища=группа"
        /// разделяются запятыми. Хранилища, названия которых определяются сертификатами
        /// (как хранилище "ЭКСТЕРН" в примере), показывать в этом списке не нужно.
        /// </summary>
        public const string CERT_USER_STORES = "CERT_USER_STORES";

        /// <summary>
        /// Сторонние хранилища сертификатом (левый список).
        ///
        /// "MyOwn=SPC,Conceptual=SPC,MyOwn=CMERCRL,PKD,FClass,POIK,ABAR,Получатели"
        ///
        /// Формат задания: список кодов хранилищ, пары "код_системного_хранилища=группа"
        /// разделяются запятыми. Как пример - "MyOwn=COMMON,CONCEPTUAL=COMMON". Если в список
        /// входит хранилище, название которого определяется сертификатом (системно-независимый
        /// код "#"), то под таким кодом задаётся вообще любое непустое значение, например:
        /// "#=USER,MyOwn=ROOT". В этом случае группа этого хранилища будет задана чуть позже.
        /// </summary>
        public const string CERT_OTHER_STORES = "CERT_OTHER_STORES";

        /// <summary>
        /// Сетевые хранилища сертификатов (левый список).
        /// </summary>
        public const string CERT_WEB_STORES = "CERT_WEB_STORES";

        ///  <summary>
        ///  Флаг: увеличивать том у стоп-файла
        ///  </summary>
        public const string VOL_FLAG = "VOL_FLAG";

        /// <summary>
        /// Read as a bool by FileLock.
        /// </summary>
        public const string FILELOCK = "FILELOCK";

        ///  <summary>
        ///  Запрет удаления файла при удалении ссылки на него или его удалении
        ///  </summary>
        public const string FILE_DONTDEL = "FILE_DONTDEL";

        /// <summary>
        /// LANGUAGE and THEME getters turn a missing value into an empty string, so callers never
        /// receive null.
        /// </summary>
        public const string LANGUAGE = "LANGUAGE";
        public const string THEME = "THEME";
        /// <summary>
        /// Read as a long, unlike most flags here.
        /// </summary>
        public const string LOCKFILE_SSCAN = "LOCKFILE_SSCAN";

        ///<summary>
        ///Перерасчет дат исполнения резолюции каскадно по дочерним резолюциям (без учета доп. по корректировке дат казначейством (холидеи)).
        ///</summary>
        public const string RESOLUTION_PLAN_DATE_CASCADE_EXTENSION = "RESOLUTION_PLAN_DATE_CASCADE_EXTENSION";

        /// <summary>
        /// Both are read as bools by the DocExe and DocSign getters at the end of the class.
        /// </summary>
        public const string DOC_EXE_FROM_PREVIOUS_RC = "DOC_EXE_FROM_PREVIOUS_RC";
        public const string DOC_SIGN_FROM_PREVIOUS_RC = "DOC_SIGN_FROM_PREVIOUS_RC";

        /// <summary>
        /// The stored number is cast to MarkKind unchecked, so a value with no matching member
        /// still comes back as that enum type.
        /// </summary>
        public static MarkKind RsInnerDefaultOrig(this UserParms param)
        {
            // Whatever GetValueAsLong yields for a missing value becomes the MarkKind with that
            // number.
            return (MarkKind)param.GetValueAsLong(RS_INNER_DEFAULT_ORIG);
        }

        public static bool RsInnerFillSendDate(this UserParms param)
        {
            return param.GetValueAsBool(RS_INNER_FILL_SEND_DATE);
        }

        public static long MarkDocument(this UserParms param)
        {
            return param.GetValueAsLong(MARKDOC);
        }

        /// <summary>
        /// MARKDOCKND and MARKDOCKND1 are different settings; KindMarkDoc reads the first,
        /// MarkDocKind the second.
        /// </summary>
        public static MarkKind KindMarkDoc(this UserParms param)
        {
            return (MarkKind)param.GetValueAsLong(MARKDOCKND);
        }

        public static MarkKind MarkDocKind(this UserParms param)
        {
            return (MarkKind)param.GetValueAsLong(MARKDOCKND1);
        }

        /// <summary>
        /// The method name differs from the key: this reads GPD_FLAG.
        /// </summary>
        public static bool SaveToJournal(this UserParms param)
        {
            return param.GetValueAsBool(GPD_FLAG);
        }

        public static bool VolFlag(this UserParms param)
        {
            return param.GetValueAsBool(VOL_FLAG);
        }

        public static bool FirstPrjExecFromPrev(this UserParms param)
        {
            return param.GetValueAsBool(FIRST_PRJEXEC_FROM_PREV);
        }

        public static bool ParentResolutionText(this UserParms param)
        {
            return param.GetValueAsBool(PARENT_RESOLUTION_TEXT);
        }

        public static bool ResolutionAuthor(this UserParms param)
        {
            return param.GetValueAsBool(RESOLUTION_AUTHOR);
        }

        public static bool PlanDateParent(this UserParms param)
        {
            return param.GetValueAsBool(PLAN_DATE_PARENT);
        }

        /// <summary>
        /// Returned as stored, and may be null when unset.
        /// </summary>
        public static string ResolutionControlState(this UserParms param)
        {
            return param.GetValue(RESOLUTION_CONTROL_STATE);
        }

        public static string ResolutionController(this UserParms param)
        {
            return param.GetValue(RESOLUTION_CONTROLLER);
        }

        public static long SendOrderTo(this UserParms param)
        {
            return param.GetValueAsLong(SEND_ORDER_TO);
        }

        public static bool ResolutionCicle(this UserParms param)
        {
            return param.GetValueAsBool(RESOLUTION_CICLE);
        }

        public static bool ShowPrjFileVersions(this UserParms param)
        {
            return param.GetValueAsBool(SHOW_PRJ_FILE_VERSIONS);
        }

        public static bool ShowPrjVisaFiles(this UserParms param)
        {
            return param.GetValueAsBool(SHOW_PRJ_VISA_FILES);
        }

        public static bool ShowPrjSignFiles(this UserParms param)
        {
            return param.GetValueAsBool(SHOW_PRJ_SIGN_FILES);
        }

        public static bool AddrWhoum(this UserParms param)
        {
            return param.GetValueAsBool(ADDR_WHOUM);
        }

        public static bool CorrSign(this UserParms param)
        {
            return param.GetValueAsBool(CORR_SIGN);
        }

        /// <summary>
        /// Автоматически ставить дату отправки при регистрации РС (исходящий)
        /// </summary>
        public static bool RsOuterFillSendDate(this UserParms param)
        {
            return param.GetValueAsBool(RS_OUTER_FILL_SEND_DATE);
        }

        /// <summary>
        /// Тип отправки для РС (исходящий)
        /// </summary>
        public static SendingType? RsOuterDefaultSendingType(this UserParms param)
        {
            var val = param.GetValueAsNullableLong(RS_OUTER_DEFAULT_SENDING_TYPE);
            // Keeps "not set" apart from a stored value: null stays null, any number is cast to
            // SendingType without a range check.
            return val == null ? null : (SendingType?)val;
        }

        /// <summary>
        /// Тип доставки для РС (исходящий)
        /// </summary>
        public static long? RsOuterDefaultDelivery(this UserParms param)
        {
            // Null means the setting is not stored, so callers can tell it apart from zero.
            return param.GetValueAsNullableLong(RS_OUTER_DEFAULT_DELIVERY);
        }

        /// <summary>
        /// The method name differs from the key: this reads AUTOLOAD_TO_EXEC_CURR_CAB.
        /// </summary>
        public static bool AutoLoad2Exec(this UserParms param)
        {
            return param.GetValueAsBool(AUTOLOAD_TO_EXEC_CURR_CAB);
        }

        public static bool ScratchResol(this UserParms param)
        {
            return param.GetValueAsBool(SCRATCH_RESOL);
        }

        /// <summary>
        /// Always returns an empty string and ignores the stored WEB_CRYPTO_ACTIVEX value.
        /// </summary>
        public static string WebCryptoActiveX(this UserParms param)
        {
            return string.Empty;
        }

        /// <summary>
        /// Always empty, whatever is stored under WEB_PKI_ACTIVEX.
        /// </summary>
        public static string WebPkiActiveX(this UserParms param)
        {
            return string.Empty;
        }

        /// <summary>
        /// Always empty, whatever is stored under WEB_CRYPTO_INITSTR.
        /// </summary>
        public static string WebCryptoInitString(this UserParms param)
        {
            return string.Empty;
        }

        /// <summary>
        /// Always empty, whatever is stored under WEB_PKI_INITSTR.
        /// </summary>
        public static string WebPkiInitString(this UserParms param)
        {
            return string.Empty;
        }

        /// <summary>
        /// Unlike the Web variants, this one reads the stored value.
        /// </summary>
        public static string CryptoActiveX(this UserParms param)
        {
            return param.GetValue(CRYPTO_ACTIVEX);
        }

        public static string CryptoInitString(this UserParms param)
        {
            return param.GetValue(CRYPTO_INITSTR);
        }

        public static string PkiActiveX(this UserParms param)
        {
            return param.GetValue(PKI_ACTIVEX);
        }

        public static string PkiInitstr(this UserParms param)
        {
            return param.GetValue(PKI_INITSTR);
        }

        /// <summary>
        /// Always false; it reads no setting.
        /// </summary>
        public static bool RemoteCryptoServer(this UserParms param)
        {
            return false;
        }

        public static string Ancud(this UserParms param)
        {
            return param.GetValue(ANCUD);
        }

        public static bool WebEdsVerifyOnServer(this UserParms param)
        {
            return param.GetValueAsBool(WEB_EDS_VERIFY_ON_SERVER);
        }

        /// <summary>
        /// Returned unparsed; the store-list format is described on CERT_USER_STORES.
        /// </summary>
        public static string CertUserStores(this UserParms param)
        {
            return param.GetValue(CERT_USER_STORES);
        }

        public static string CertOtherStores(this UserParms param)
        {
            return param.GetValue(CERT_OTHER_STORES);
        }

        /// <summary>
        /// Always empty, whatever is stored under CERT_WEB_STORES.
        /// </summary>
        public static string CertWebStores(this UserParms param)
        {
            return string.Empty;
        }

        public static bool FileLock(this UserParms param)
        {
            return param.GetValueAsBool(FILELOCK);
        }

        public static bool FileDontDel(this UserParms param)
        {
            return param.GetValueAsBool(FILE_DONTDEL);
        }

        public static bool ClassifWebSuggestion(this UserParms param)
        {
            return param.GetValueAsBool(CLASSIF_WEB_SUGGESTION);
        }

        public static string Category(this UserParms param)
        {
            return param.GetValue(CATEGORY);
        }

        public static long LockFileSscan(this UserParms param)
        {
            return param.GetValueAsLong(LOCKFILE_SSCAN);
        }

        public static bool ResolutionPlanDateCascadeExtension(this UserParms param)
        {
            return param.GetValueAsBool(RESOLUTION_PLAN_DATE_CASCADE_EXTENSION);
        }

        /// <summary>
        /// Setters take the helper service rather than UserParms, so writes go through it and not
        /// through the read model.
        /// </summary>
        public static void SetAutoLoad2Exec(this UserParmsHelperService param, bool value)
        {
            param.SetBoolValue(AUTOLOAD_TO_EXEC_CURR_CAB, value);
        }

        public static void SetScratchResol(this UserParmsHelperService param, bool value)
        {
            param.SetBoolValue(SCRATCH_RESOL, value);
        }

        public static void SetWebEdsVerifyOnServer(this UserParmsHelperService param, bool value)
        {
            param.SetBoolValue(WEB_EDS_VERIFY_ON_SERVER, value);
        }

        public static void SetShowPrjFileVersions(this UserParmsHelperService param, bool value)
        {
            param.SetBoolValue(SHOW_PRJ_FILE_VERSIONS, value);
        }

        public static void SetShowPrjVisaFiles(this UserParmsHelperService param, bool value)
        {
            param.SetBoolValue(SHOW_PRJ_VISA_FILES, value);
        }

        public static void SetShowPrjSignFiles(this UserParmsHelperService param, bool value)
        {
            param.SetBoolValue(SHOW_PRJ_SIGN_FILES, value);
        }

        /// <summary>
        /// Null is mapped to an empty string here, so an unset language and an empty one look the
        /// same to callers.
        /// </summary>
        public static string Language(this UserParms param)
        {
            return param.GetValue(LANGUAGE) ?? "";
        }

        /// <summary>
        /// The value must not be null, as DisallowNull marks.
        /// </summary>
        public static void SetLanguage(this UserParmsHelperService param, [DisallowNull] string value)
        {
            param.SetStringValue(LANGUAGE, value);
        }

        public static string Theme(this UserParms param)
        {
            return param.GetValue(THEME) ?? "";
        }

        /// <summary>
        /// Unlike SetLanguage, this parameter carries no DisallowNull marker.
        /// </summary>
        public static void SetTheme(this UserParmsHelperService param, string value)
        {
            param.SetStringValue(THEME, value);
        }

        /// <summary>
        /// Автоподгрузка файла при первом действии подготовки проекта
        /// </summary>
        public static bool DocExeFromPreviousRc(this UserParms param)
        {
            return param.GetValueAsBool(DOC_EXE_FROM_PREVIOUS_RC);
        }

        /// <summary>
        /// Автоподгрузка визовых файлов из подготовки уровнем выше
        /// </summary>
        public static bool DocSignFromPreviousRc(this UserParms param)
        {
            return param.GetValueAsBool(DOC_SIGN_FROM_PREVIOUS_RC);
        }
    }
}
