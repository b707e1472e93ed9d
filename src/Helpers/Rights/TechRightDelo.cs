/*
 * Defines a fixed set of technical rights as static singletons, each pairing a right number with a
 * display name from TechRightNames. Init builds every instance and stores it in a private static
 * field, and the public static properties only return those fields, so each reads null until Init
 * has run. Because the constructor is private, Init is the only place instances come from, and
 * callers see them through the TechRightBase type. The right numbers are assigned explicitly and
 * are not contiguous.
 */
using Briraria.Delo.Platform.Storage.Model.Localization;
using System;

namespace Briraria.Delo.Platform.Storage.Helpers.Rights
{
    /// <summary>
    /// Being sealed with only a private constructor, no other type can add members to this set or
    /// derive new rights from it.
    /// </summary>
    public sealed class TechRightDelo : TechRightBase
    {
        /// <summary>
        /// Leaves isOverride and isExclude at the base defaults of false. It uses the base
        /// constructor that takes a name delegate, so every instance carries one.
        /// </summary>
        private TechRightDelo(int right, Func<string> name) : base(right, name) { }

        /// <summary>
        /// Backing fields written only by Init. They have no initializers, so they hold null before
        /// Init runs, and they are replaced with new objects if Init is called again.
        /// </summary>
        static TechRightDelo _users, 
                _currOrganiz, 
                _organizList, 
                _organizTypes, 
                _regions, 
                _adresatCategories,
                _calendarSettings,
                _rubrics, 
                _docgroups,
                _departments,
                _deliveryTypes,
                _reestrTypes,
                _linkTypes,
                _deloNomenkl,
                _securGrifs,
                _citizens,
                _citstatuses,
                _cabinets,
                _arrDescripts,
                _templates,
                _editUserProtocol,
                _manageCertificate,
                _visaTypes,
                _figRoles,
                _resCategories,
                _systemParms,
                _execStatuses,
                _replyStatuses,
                _procPeredachiDocs,
                _viewProtSettings,
                _protVigruz,
                _notificationManage,
                _partionPostSettings,
                _sevCL,
                _bufCL,
                _resPriority,
                _edsCategory,
                _resPrjStatus,
                _fileTypes,
                _fileCategory,
                _prjStage,
                _bpmProcManage,
                _addressVid,
                _backgroundTasks,
                _formatCl,
                _medoCL,
                _docVid,
                _commonLists,
                _srchGroup,
                _usersSrchGroup,
                _prolongationReasons,
                _dosStatusCl;

        /// <summary>
        /// Must run before any property here is read. Each call creates fresh instances, so a
        /// reference taken before a repeat call and one taken after are different objects even for
        /// the same right number.
        /// </summary>
        public static void Init()
        {
            // Each lambda reads its TechRightNames member when Name is accessed, not here, so the
            // text follows whatever that member returns at read time.
            _users = new TechRightDelo(1, () => TechRightNames.Users);
            _currOrganiz = new TechRightDelo(2, () => TechRightNames.CurrOrganiz);
            _organizList = new TechRightDelo(3, () => TechRightNames.OrganizList);
            _organizTypes = new TechRightDelo(4, () => TechRightNames.OrganizTypes);
            _regions = new TechRightDelo(5, () => TechRightNames.Regions);
            _adresatCategories = new TechRightDelo(6, () => TechRightNames.AdresatCategories);
            _calendarSettings = new TechRightDelo(7, () => TechRightNames.CalendarSettings);
            _rubrics = new TechRightDelo(8, () => TechRightNames.Rubrics);
            _docgroups = new TechRightDelo(9, () => TechRightNames.Docgroups);
            _departments = new TechRightDelo(10, () => TechRightNames.Departments);
            _deliveryTypes = new TechRightDelo(11, () => TechRightNames.DeliveryTypes);
            _reestrTypes = new TechRightDelo(12, () => TechRightNames.ReestrTypes);
            _linkTypes = new TechRightDelo(13, () => TechRightNames.LinkTypes);
            _deloNomenkl = new TechRightDelo(14, () => TechRightNames.DeloNomenkl);
            _securGrifs = new TechRightDelo(15, () => TechRightNames.SecurGrifs);
            _citizens = new TechRightDelo(16, () => TechRightNames.Citizens);
            _citstatuses = new TechRightDelo(17, () => TechRightNames.Citstatuses);
            _cabinets = new TechRightDelo(18, () => TechRightNames.Cabinets);
            _arrDescripts = new TechRightDelo(19, () => TechRightNames.ArrDescripts);
            _templates = new TechRightDelo(20, () => TechRightNames.Templates);
            _editUserProtocol = new TechRightDelo(21, () => TechRightNames.EditUserProtocol);
            _manageCertificate = new TechRightDelo(22, () => TechRightNames.ManageCertificate);
            _visaTypes = new TechRightDelo(23, () => TechRightNames.VisaTypes);
            _figRoles = new TechRightDelo(24, () => TechRightNames.FigRoles);
            _resCategories = new TechRightDelo(25, () => TechRightNames.ResCategories);
            _systemParms = new TechRightDelo(26, () => TechRightNames.SystemParms);
            _execStatuses = new TechRightDelo(27, () => TechRightNames.ExecStatuses);
            _replyStatuses = new TechRightDelo(28, () => TechRightNames.ReplyStatuses);
            _procPeredachiDocs = new TechRightDelo(29, () => TechRightNames.ProcPeredachiDocs);
            _viewProtSettings = new TechRightDelo(30, () => TechRightNames.ViewProtSettings);
            _protVigruz = new TechRightDelo(31, () => TechRightNames.ProtVigruz);
            _notificationManage = new TechRightDelo(32, () => TechRightNames.NotificationManage);
            _partionPostSettings = new TechRightDelo(33, () => TechRightNames.PartionPostSettings);
            _sevCL = new TechRightDelo(34, () => TechRightNames.SevCL);
            _bufCL = new TechRightDelo(35, () => TechRightNames.BufCL);
            _resPriority = new TechRightDelo(36, () => TechRightNames.ResPriority);
            // Numbers 38 and 39 are not assigned in this list; the next right created is 40.
            _edsCategory = new TechRightDelo(37, () => TechRightNames.EdsCategory);
            _resPrjStatus = new TechRightDelo(40, () => TechRightNames.ResPrjStatus);
            // Likewise, 42 is skipped between FileTypes and FileCategory, and 45 between PrjStage
            // and BpmProcManage.
            _fileTypes = new TechRightDelo(41, () => TechRightNames.FileTypes);
            _fileCategory = new TechRightDelo(43, () => TechRightNames.FileCategory);
            _prjStage = new TechRightDelo(44, () => TechRightNames.PrjStage);
            _bpmProcManage = new TechRightDelo(46, () => TechRightNames.BpmProcManage);
            _addressVid = new TechRightDelo(47, () => TechRightNames.AddressVid);
            _backgroundTasks = new TechRightDelo(48, () => TechRightNames.BackgroundTasks);
            _formatCl = new TechRightDelo(49, () => TechRightNames.FormatCl);
            _medoCL = new TechRightDelo(50, () => TechRightNames.MedoCL);
            _docVid = new TechRightDelo(51, () => TechRightNames.DocVid);
            // After CommonLists at 52 the sequence resumes at 57, leaving 53 through 56 unassigned
            // here.
            _commonLists = new TechRightDelo(52, () => TechRightNames.CommonLists);
            _srchGroup = new TechRightDelo(57, () => TechRightNames.SrchGroup);
            _usersSrchGroup = new TechRightDelo(58, () => TechRightNames.UsersSrchGroup);
            _prolongationReasons = new TechRightDelo(59, () => TechRightNames.ProlongationReasons);
            // DosStatusCl at 60 is the highest number created, and Init builds 52 instances in
            // total, one per field.
            _dosStatusCl = new TechRightDelo(60, () => TechRightNames.DosStatusCl);
        }

        /// <summary>
        /// Each property returns its field as is, with no lazy creation or null check, so reading
        /// one before Init gives null. The TechRightBase return type exposes only the base members,
        /// such as Name.
        /// </summary>
        public static TechRightBase Users => _users;
        public static TechRightBase CurrOrganiz => _currOrganiz;
        public static TechRightBase OrganizList => _organizList;
        public static TechRightBase OrganizTypes => _organizTypes;
        public static TechRightBase Regions => _regions;
        public static TechRightBase AdresatCategories => _adresatCategories;
        public static TechRightBase CalendarSettings => _calendarSettings;
        public static TechRightBase Rubrics => _rubrics;
        public static TechRightBase Docgroups => _docgroups;
        public static TechRightBase Departments => _departments;
        public static TechRightBase DeliveryTypes => _deliveryTypes;
        public static TechRightBase ReestrTypes => _reestrTypes;
        public static TechRightBase LinkTypes => _linkTypes;
        public static TechRightBase DeloNomenkl => _deloNomenkl;
        public static TechRightBase SecurGrifs => _securGrifs;
        public static TechRightBase Citizens => _citizens;
        public static TechRightBase Citstatuses => _citstatuses;
        public static TechRightBase Cabinets => _cabinets;
        public static TechRightBase ArrDescripts => _arrDescripts;
        public static TechRightBase Templates => _templates;
        public static TechRightBase EditUserProtocol => _editUserProtocol;
        public static TechRightBase ManageCertificate => _manageCertificate;
        public static TechRightBase VisaTypes => _visaTypes;
        public static TechRightBase FigRoles => _figRoles;
        public static TechRightBase ResCategories => _resCategories;
        public static TechRightBase SystemParms => _systemParms;
        public static TechRightBase ExecStatuses => _execStatuses;
        public static TechRightBase ReplyStatuses => _replyStatuses;
        public static TechRightBase ProcPeredachiDocs => _procPeredachiDocs;
        public static TechRightBase ViewProtSettings => _viewProtSettings;
        /// <summary>
        /// The properties are not in number order: NotificationManage (32) comes before ProtVigruz
        /// (31), and SevCL (34) before PartionPostSettings (33). The order has no effect, since
        /// each property reads only its own field.
        /// </summary>
        public static TechRightBase NotificationManage => _notificationManage;
        public static TechRightBase ProtVigruz => _protVigruz;
        public static TechRightBase SevCL => _sevCL;
        public static TechRightBase PartionPostSettings => _partionPostSettings;
        public static TechRightBase BufCL => _bufCL;
        public static TechRightBase ResPriority => _resPriority;
        public static TechRightBase EdsCategory => _edsCategory;
        /// <summary>
        /// ResPrjStatus is right number 40, the first one created after the gap that follows
        /// EdsCategory at 37.
        /// </summary>
        public static TechRightBase ResPrjStatus => _resPrjStatus;
        public static TechRightBase FileTypes => _fileTypes;
        public static TechRightBase FileCategory => _fileCategory;
        public static TechRightBase PrjStage => _prjStage;
        public static TechRightBase BpmProcManage => _bpmProcManage;
        public static TechRightBase AddressVid => _addressVid;
        public static TechRightBase BackgroundTasks => _backgroundTasks;
        public static TechRightBase FormatCl => _formatCl;
        /// <summary>
        /// DocVid (51) and MedoCL (50) also appear here in reverse number order.
        /// </summary>
        public static TechRightBase DocVid => _docVid;
        public static TechRightBase MedoCL => _medoCL;
        public static TechRightBase CommonLists => _commonLists;
        public static TechRightBase SrchGroup => _srchGroup;
        public static TechRightBase UsersSrchGroup => _usersSrchGroup;
        public static TechRightBase ProlongationReasons => _prolongationReasons;
        /// <summary>
        /// Last accessor, returning the right numbered 60, which stays null until Init has assigned
        /// it.
        /// </summary>
        public static TechRightBase DosStatusCl => _dosStatusCl;
}
}
