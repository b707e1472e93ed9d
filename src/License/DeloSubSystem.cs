using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.License
{
    /// <summary>
    /// Используйте класс SubSystemBase
    /// </summary>
    [System.Obsolete("Используйте SubSystemBase")]
    public enum DeloSubSystem : uint
    {
        /// <summary>
        /// Backed by uint, so negative codes cannot be represented and converting from a signed int
        /// needs an explicit cast. The names shared with DeloOption (DeloWeb, Scan, StreamScan,
        /// Eds, PrintBarCode, Notification, FindBarCode, ARM, Competitive, EDITORMO) carry the same
        /// numbers there, so converting through the number keeps the meaning.
        /// </summary>
        DeloWeb = 2,
        Scan = 3,
        StreamScan = 4,
        Eds = 6,
        PrintBarCode = 16,
        Notification = 17,
        FindBarCode = 18,
        /// <summary>
        /// Codes are sparse: 0, 1, 5, 7 to 15, 19, 20, 22, 24, 27, 31 and 55 have no member.
        /// Casting such a number still yields a value, and Enum.IsDefined reports it as false.
        /// </summary>
        PartialPost = 21,
        Sev = 23,
        MEDO = 25,
        ARM = 26,
        Competitive = 28,
        IReception = 29,
        CitRequest = 30,
        DeloWebSrv = 32,
        RemoutEds = 33,
        KremlinRu = 34,
        MEDOEXT = 35,
        RROCCTU = 36,
        MRCHART = 37,
        MTG = 38,
        DepRepl = 39,
        POSINTEGRATION = 40,
        DIADOK = 41,

        ///<summary>
        /// Вывод текста в блокнот
        /// </summary>
        EDITORMO = 42,

        ///<summary>
        /// Интеграционный модуль межведомственных запросов на портале госуслуг (МВ) 
        /// проверка данных в ЕГРЮЛ 
        /// </summary>
        GosUslugiSmev = 43,

        ///<summary>
        /// Интеграционный модуль межведомственных запросов на портале госуслуг (МВ) 
        /// проверка данных в  ГЕПС
        /// </summary>
        GosUslugiSmevGeps = 44,

        ///<summary>
        /// Интеграционный модуль межведомственных запросов на портале госуслуг (МВ) 
        /// проверка данных в  ФССП
        /// </summary>
        GosUslugiSmevFssp = 45,

        ///<summary>
        /// Интеграционный модуль межведомственных запросов на портале госуслуг (МВ) 
        /// проверка данных в  КНД
        /// </summary>
        GosUslugiSmevTorKnd = 46,

        ///<summary>
        /// Интеграционный модуль межведомственных запросов на портале госуслуг (МВ) 
        /// Проверка по ГИС ГМП
        /// </summary>
        GosUslugiSmevGisGmp = 47,

        ///<summary>
        /// Интеграционный модуль межведомственных запросов на портале госуслуг (МВ) 
        /// Проверка по ФИАС
        /// </summary>
        GosUslugiSmevErn = 48,

        ///<summary>
        /// Интеграционный модуль межведомственных запросов на портале госуслуг (МВ) 
        /// Проверка документа на соответствие требованиям ПП РФ от 27.09.2011 № 797 в части формирования и направления межведомственных запросов через ПГС в форме электронного документа
        /// </summary>
        GosUslugiSmevEpguPprf277 = 49,

        ///<summary>
        /// Интеграционный модуль межведомственных запросов на портале госуслуг (МВ) 
        /// АДМИНИСТРАТИВНАЯ ПРОЦЕДУРА
        /// </summary>
        GosUslugiSmevAdmin = 50,

        ///<summary>
        /// Резерв
        /// </summary>
        Reserved1 = 51,

        ///<summary>
        /// Резерв
        /// </summary>
        Reserved2 = 52,

        ///<summary>
        /// Резерв
        /// </summary>
        Reserved3 = 53,

        ///<summary>
        /// Резерв
        /// </summary>
        Reserved4 = 54,

        // Так как значение 55 не задействовано, оно пропущено. Переход от 54 к 56 законный

        ///<summary>
        /// Интеграционный модуль межведомственных запросов на портале госуслуг (МВ) 
        /// </summary>
        GosUslugiSmevZags = 56,

        ///<summary>
        /// Интеграционный модуль межведомственных запросов на портале госуслуг (МВ) 
        /// </summary>
        GosUslugiSmevPgs = 57,

        /// <summary>
        /// Модуль совместной работы с предприятиями
        /// </summary>
        DeloEnterprise = 58
    }
}
