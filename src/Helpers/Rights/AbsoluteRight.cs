using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.Helpers.Rights
{
    /// <summary>
    /// Используйте AbsoluteRightBase
    /// </summary>
    [System.Obsolete("Используйте AbsoluteRightBase")]
    public enum AbsoluteRight
    {
        /// <summary>
        /// 1.Возможность выполнения административных функций
        /// </summary>
        Admin = 1,

        /// <summary>
        /// 2.Полный обзор регистрационых карточек (без ограничений по грифу и грифу допуска)
        /// </summary>
        SearchInAllCards = 2,

        /// <summary>
        /// 3.Право отправки рабочих реестров другим пользователям (должно быть и право на работу с реестрами)
        /// </summary>
        SendRegistry = 3,

        /// <summary>
        /// 4.Право визуализации всех резолюций в регистрационых карточках
        /// </summary>
        ViewAllResolution = 4,

        /// <summary>
        /// 5.Право ввода резолюций в регистрационых карточках
        /// </summary>
        AddResolution = 5,

        /// <summary>
        /// Sits among the low codes but its value is 52. Members match by value, not by position,
        /// so moving this line changes nothing, while changing 52 makes it a different right code.
        /// Values are not contiguous: 31 and 40 to 51 have no member here.
        /// </summary>
        AddResolutionAll = 52,

        /// <summary>
        /// 6.Право исполнения резолюций с правом на Отчет о выполнении
        /// </summary>
        ExecResolution = 6,

        /// <summary>
        /// 7.Право установки признака контроля резолюций в регистрационых карточках
        /// </summary>
        ControlResolution = 7,

        /// <summary>
        /// 8.Право ввода в справочник Организации
        /// </summary>
        AddOrganization = 8,

        /// <summary>
        /// 9.Право изменения реквизитов Организации для тех организаций, у которых не был задан создавший пользователь
        /// </summary>
        EditOrganization = 9,

        /// <summary>
        /// 10.Право выбора свободного регномера из числа предварительно зарезервированных
        /// </summary>
        EditFreeNum = 10,

        /// <summary>
        /// 11.Право на визирование проекта документа (обработка визы)
        /// </summary>
        VisaProject = 11,

        /// <summary>
        /// 12.Право перехода к документу во внешней системе для исполнения проекта документа
        /// </summary>
        SignProject = 12,

        /// <summary>
        /// AddNP and AddDossier share the value 13, so both names denote one right, and a check
        /// against either passes for the other. ToString or Enum.GetName on 13 may return either
        /// name, so persist and compare the number, never the name text.
        /// </summary>
        AddNP = 13,

        /// <summary>
        /// 13.Право на занесение новых дел без ограничения
        /// </summary>
        AddDossier = 13,

        /// <summary>
        /// EditNP and WorkWithDossier likewise share 14. Casting 14 gives a single value equal to
        /// both members. A switch can carry only one of the two as a case label, because duplicate
        /// case values do not compile.
        /// </summary>
        EditNP = 14,

        /// <summary>
        /// 14.Право на только на изменение реквизитов дел без ограничения.
        /// </summary>
        WorkWithDossier = 14,

        /// <summary>
        /// 15.Право на получение особого статуса поиска СР "находится на контроле" (при снятии/установке этого статуса в операции поиска)
        /// </summary>
        OnControl = 15,

        /// <summary>
        /// 16.Пользователь может выполнять запросы к базе данных документов при подготовке ежемесячных или годовых отчетов о состоянии делопроизводства
        /// </summary>
        MakeSystemQuery = 16,

        /// <summary>
        /// 17.Право на создание обстоятельства
        /// </summary>
        AddObst = 17,

        /// <summary>
        /// 18.Право на редактирование обстоятельства
        /// </summary>
        EditObst = 18,

        /// <summary>
        /// 19.Право удаление всех документов по запросу(должно быть и право на поиск)
        /// </summary>
        GroupDeleteDoc = 19,

        /// <summary>
        /// 20.Право управления оповещениями пользователей и рассылки по типам оповещений
        /// </summary>
        ManageNotifications = 20,

        /// <summary>
        /// 21.Право добавления сведений о Гражданине(Обратившемся лице)
        /// </summary>
        AddCitizen = 21,

        /// <summary>
        /// 22.Право редактирования сведений о Гражданине(Обратившемся лице)
        /// </summary>
        EditCitizen = 22,

        /// <summary>
        /// 23.Право добавления резолюции без возможности исполнять документ
        /// </summary>
        AddResolutionProject = 23,

        /// <summary>
        /// 24.Право просмотра файлов во всех регистрационных карточках
        /// </summary>
        ReadFileInAllCards = 24,

        /// <summary>
        /// 25.Право доступа к грифованной регистрационной карточке
        /// </summary>
        ViewConfidentionalRc = 25,

        /// <summary>
        /// 26.Право доступа к грифованному файлу
        /// </summary>
        ViewConfidentionalFile = 26,

        /// <summary>
        /// 27.Право добавления резолюции без ограничений на количество визируемых-исполняющих из резолюции
        /// </summary>
        AddResolutionIsUnlim = 27,

        /// <summary>
        /// 28.Право добавления резолюции без возможности исполнять документ без ограничений на количество визируемых-исполняющих из резолюции
        /// </summary>
        AddResolutionProjectIsUnlim = 28,

        /// <summary>
        /// 29.Право на доступ к проектам
        /// </summary>
        AddProject = 29,                    

        /// <summary>
        /// 30.Право на работу с раббочим места работников СЭИ
        /// </summary>
        SSTU = 30,

        /// <summary>
        /// 32.Пользователь может отправлять (заполнять) отчет о выполнении из резолюций (обработка отчетов о выполнении)
        /// </summary>
        ExecProject = 32,

        /// <summary>
        /// 33.Право доступа к раб.мест Ответственного за проект (без права создания)
        /// </summary>
        ViewProject = 33,

        /// <summary>
        /// 34.Право доступа к конфиденциальному файлу
        /// </summary>
        ViewStrictAccessFile = 34,

        /// <summary>
        /// 35.Право просмотра расписания событий
        /// </summary>
        ViewEvents = 35,

        /// <summary>
        /// 36.Право добавления, редактирования и удаления событий в расписании для всех типов событий
        /// </summary>
        EditEvents = 36,

        /// <summary>
        /// 37.Право ввода и использования групп поиска.
        /// </summary>
        UseSrchGroup = 37,

        /// <summary>
        /// 38.Право работать с удалёнными регистрационными картами
        /// </summary>
        UndeleteRc = 38,

        /// <summary>
        /// МИПА
        /// </summary>
        MIPA = 39
    }
}
