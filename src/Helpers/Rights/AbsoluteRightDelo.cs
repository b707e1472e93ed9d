/*
 * Holds the fixed set of absolute rights as singletons. Init builds one instance per right number,
 * and each construction registers itself in the RightBase<AbsoluteRightBase> registry under the
 * key (AbsoluteRightBase, number). After that, the static properties hand out those same
 * instances, and AbsoluteRightBase.GetInstance(number) or GetInstances() find them through the
 * registry. Init must run once before any property is read or any lookup is made; until then the
 * properties return null and lookups find nothing.
 */
namespace Briraria.Delo.Platform.Storage.Helpers.Rights
{
    /// <summary>
    /// Sealed with a private constructor, so Init is the only place instances of this class come
    /// from, and the registry holds just the numbers Init lists.
    /// </summary>
    public sealed class AbsoluteRightDelo : AbsoluteRightBase
    {
        #region Fields

        /// <summary>
        /// Each field stays null until Init assigns it. The fields keep the instances reachable
        /// from the typed properties below, while the registry in RightBase keeps them reachable by
        /// number.
        /// </summary>
        private static AbsoluteRightDelo _admin;
        private static AbsoluteRightDelo _searchInAllCards;
        private static AbsoluteRightDelo _sendRegistry;
        private static AbsoluteRightDelo _viewAllResolution;
        private static AbsoluteRightDelo _addResolution;
        private static AbsoluteRightDelo _addResolutionAll;
        private static AbsoluteRightDelo _execResolution;
        private static AbsoluteRightDelo _controlResolution;
        private static AbsoluteRightDelo _addOrganization;
        private static AbsoluteRightDelo _editOrganization;
        private static AbsoluteRightDelo _editFreeNum;
        private static AbsoluteRightDelo _visaProject;
        private static AbsoluteRightDelo _signProject;
        private static AbsoluteRightDelo _addDossier;
        private static AbsoluteRightDelo _workWithDossier;
        private static AbsoluteRightDelo _onControl;
        private static AbsoluteRightDelo _makeSystemQuery;
        private static AbsoluteRightDelo _groupDeleteDoc;
        private static AbsoluteRightDelo _manageNotifications;
        private static AbsoluteRightDelo _addCitizen;
        private static AbsoluteRightDelo _editCitizen;
        private static AbsoluteRightDelo _addResolutionProject;
        private static AbsoluteRightDelo _readFileInAllCards;
        private static AbsoluteRightDelo _viewConfidentionalRc;
        private static AbsoluteRightDelo _viewConfidentionalFile;
        private static AbsoluteRightDelo _addResolutionIsUnlim;
        private static AbsoluteRightDelo _addResolutionProjectIsUnlim;
        private static AbsoluteRightDelo _addProject;
        private static AbsoluteRightDelo _sstu;
        private static AbsoluteRightDelo _execProject;
        private static AbsoluteRightDelo _viewProject;
        private static AbsoluteRightDelo _viewStrictAccessFile;
        private static AbsoluteRightDelo _viewEvents;
        private static AbsoluteRightDelo _editEvents;
        private static AbsoluteRightDelo _useSrchGroup;
        private static AbsoluteRightDelo _undeleteRc;
        private static AbsoluteRightDelo _mipa;

        #endregion

        /// <summary>
        /// Passes no override or exclude flag, so every instance is a plain registration, and a
        /// second plain instance with the same number makes the RightBase constructor throw
        /// InvalidOperationException.
        /// </summary>
        AbsoluteRightDelo(int right) : base(right)
        { }

        #region Public methods

        /// <summary>
        /// Calling Init a second time throws on its first line, because new AbsoluteRightDelo(1)
        /// finds number 1 already held by a non-override instance. If a constructor throws partway,
        /// the fields assigned before it keep their new instances and the rest keep their old
        /// values.
        /// </summary>
        public static void Init()
        {
            // The numbers are what the explicit int and long conversions yield and what equality
            // compares; only their distinctness within AbsoluteRightBase matters to the registry,
            // not the order of these lines.
            _admin = new AbsoluteRightDelo(1);
            _searchInAllCards = new AbsoluteRightDelo(2);
            _sendRegistry = new AbsoluteRightDelo(3);
            _viewAllResolution = new AbsoluteRightDelo(4);
            _addResolution = new AbsoluteRightDelo(5);
            // AddResolutionAll takes 52, out of sequence with its neighbours, which still works
            // because the registry keys on the number alone.
            _addResolutionAll = new AbsoluteRightDelo(52);
            _execResolution = new AbsoluteRightDelo(6);
            _controlResolution = new AbsoluteRightDelo(7);
            _addOrganization = new AbsoluteRightDelo(8);
            _editOrganization = new AbsoluteRightDelo(9);
            _editFreeNum = new AbsoluteRightDelo(10);
            _visaProject = new AbsoluteRightDelo(11);
            _signProject = new AbsoluteRightDelo(12);
            _addDossier = new AbsoluteRightDelo(13);
            _workWithDossier = new AbsoluteRightDelo(14);
            _onControl = new AbsoluteRightDelo(15);
            _makeSystemQuery = new AbsoluteRightDelo(16);
            // 19 follows 16, so this class registers nothing for 17 or 18, and
            // AbsoluteRightBase.GetInstance(17) finds no instance from it.
            _groupDeleteDoc = new AbsoluteRightDelo(19);
            _manageNotifications = new AbsoluteRightDelo(20);
            _addCitizen = new AbsoluteRightDelo(21);
            _editCitizen = new AbsoluteRightDelo(22);
            _addResolutionProject = new AbsoluteRightDelo(23);
            _readFileInAllCards = new AbsoluteRightDelo(24);
            _viewConfidentionalRc = new AbsoluteRightDelo(25);
            _viewConfidentionalFile = new AbsoluteRightDelo(26);
            _addResolutionIsUnlim = new AbsoluteRightDelo(27);
            _addResolutionProjectIsUnlim = new AbsoluteRightDelo(28);
            _addProject = new AbsoluteRightDelo(29);
            _sstu = new AbsoluteRightDelo(30);
            // 31 is skipped between SSTU (30) and ExecProject (32), so this class registers no
            // instance for 31.
            _execProject = new AbsoluteRightDelo(32);
            _viewProject = new AbsoluteRightDelo(33);
            _viewStrictAccessFile = new AbsoluteRightDelo(34);
            _viewEvents = new AbsoluteRightDelo(35);
            _editEvents = new AbsoluteRightDelo(36);
            _useSrchGroup = new AbsoluteRightDelo(37);
            _undeleteRc = new AbsoluteRightDelo(38);
            _mipa = new AbsoluteRightDelo(39);
        }

        #endregion

        /// <summary>
        /// The properties are typed as AbsoluteRightBase. Callers can therefore compare them with
        /// instances fetched through AbsoluteRightBase.GetInstance using ==, which matches on the
        /// number alone. Reading one before Init returns null.
        /// </summary>
        public static AbsoluteRightBase Admin => _admin;
        public static AbsoluteRightBase SearchInAllCards => _searchInAllCards;
        public static AbsoluteRightBase SendRegistry => _sendRegistry;
        public static AbsoluteRightBase ViewAllResolution => _viewAllResolution;
        public static AbsoluteRightBase AddResolution => _addResolution;
        public static AbsoluteRightBase AddResolutionAll => _addResolutionAll;
        public static AbsoluteRightBase ExecResolution => _execResolution;
        public static AbsoluteRightBase ControlResolution => _controlResolution;
        public static AbsoluteRightBase AddOrganization => _addOrganization;
        public static AbsoluteRightBase EditOrganization => _editOrganization;
        public static AbsoluteRightBase EditFreeNum => _editFreeNum;
        public static AbsoluteRightBase VisaProject => _visaProject;
        public static AbsoluteRightBase SignProject => _signProject;
        public static AbsoluteRightBase AddDossier => _addDossier;
        public static AbsoluteRightBase WorkWithDossier => _workWithDossier;
        public static AbsoluteRightBase OnControl => _onControl;
        public static AbsoluteRightBase MakeSystemQuery => _makeSystemQuery;
        public static AbsoluteRightBase GroupDeleteDoc => _groupDeleteDoc;
        public static AbsoluteRightBase ManageNotifications => _manageNotifications;
        public static AbsoluteRightBase AddCitizen => _addCitizen;
        public static AbsoluteRightBase EditCitizen => _editCitizen;
        public static AbsoluteRightBase AddResolutionProject => _addResolutionProject;
        public static AbsoluteRightBase ReadFileInAllCards => _readFileInAllCards;
        public static AbsoluteRightBase ViewConfidentionalRc => _viewConfidentionalRc;
        public static AbsoluteRightBase ViewConfidentionalFile => _viewConfidentionalFile;
        public static AbsoluteRightBase AddResolutionIsUnlim => _addResolutionIsUnlim;
        public static AbsoluteRightBase AddResolutionProjectIsUnlim => _addResolutionProjectIsUnlim;
        public static AbsoluteRightBase AddProject => _addProject;
        /// <summary>
        /// Reads the field directly rather than going through the registry. If an override for
        /// number 30 were later registered under AbsoluteRightBase, GetInstance(30) would return
        /// it, but this property would still return the instance Init created.
        /// </summary>
        public static AbsoluteRightBase SSTU => _sstu;
        public static AbsoluteRightBase ExecProject => _execProject;
        public static AbsoluteRightBase ViewProject => _viewProject;
        public static AbsoluteRightBase ViewStrictAccessFile => _viewStrictAccessFile;
        public static AbsoluteRightBase ViewEvents => _viewEvents;
        public static AbsoluteRightBase EditEvents => _editEvents;
        public static AbsoluteRightBase UseSrchGroup => _useSrchGroup;
        public static AbsoluteRightBase UndeleteRc => _undeleteRc;
        public static AbsoluteRightBase MIPA => _mipa;
    }
}
