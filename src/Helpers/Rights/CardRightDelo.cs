/*
 * Holds the card rights as singletons numbered 1 to 22. Init creates one instance per number, each
 * registering itself in the RightBase<CardRightBase> registry under (CardRightBase, number), and
 * the static properties return those instances. That registry is separate from the absolute and
 * stream scan ones, so number 1 here does not collide with AbsoluteRightDelo's 1. Init must run
 * once before the properties or CardRightBase.GetInstance are used.
 */
namespace Briraria.Delo.Platform.Storage.Helpers.Rights
{
    /// <summary>
    /// Sealed with a private constructor, so only Init creates instances of this class.
    /// </summary>
    public sealed class CardRightDelo : CardRightBase
    {
        #region Fields

        /// <summary>
        /// Null until Init; kept so each property can return its instance without a registry
        /// lookup.
        /// </summary>
        private static CardRightDelo _regDoc;
        private static CardRightDelo _search;
        private static CardRightDelo _editRc;
        private static CardRightDelo _delRc;
        private static CardRightDelo _forwardRc;
        private static CardRightDelo _reports;
        private static CardRightDelo _remarkDoc;
        private static CardRightDelo _wDelo;
        private static CardRightDelo _acquaintanceRc;
        private static CardRightDelo _email;
        private static CardRightDelo _markSend;
        private static CardRightDelo _deposit;
        private static CardRightDelo _addFiles;
        private static CardRightDelo _readFiles;
        private static CardRightDelo _updFiles;
        private static CardRightDelo _delFiles;
        private static CardRightDelo _viewResol;
        private static CardRightDelo _sevSend;
        private static CardRightDelo _editArRcValue;
        private static CardRightDelo _editRefRubric;
        private static CardRightDelo _editRefLink;
        private static CardRightDelo _sdsSend;

        #endregion

        /// <summary>
        /// A plain registration with no override or exclude flag, so a repeated number throws
        /// InvalidOperationException.
        /// </summary>
        CardRightDelo(int right) : base(right)
        { }

        #region Public methods

        /// <summary>
        /// Not repeatable: a second call throws at new CardRightDelo(1), because number 1 is
        /// already registered as non-override.
        /// </summary>
        public static void Init()
        {
            // Numbers run 1 to 22 with no gaps. After a single Init, CardRightBase.GetInstances()
            // lists them in this order, since each constructor appends to the per-type list.
            _regDoc = new CardRightDelo(1);
            _search = new CardRightDelo(2);
            _editRc = new CardRightDelo(3);
            _delRc = new CardRightDelo(4);
            _forwardRc = new CardRightDelo(5);
            _reports = new CardRightDelo(6);
            _remarkDoc = new CardRightDelo(7);
            _wDelo = new CardRightDelo(8);
            _acquaintanceRc = new CardRightDelo(9);
            _email = new CardRightDelo(10);
            _markSend = new CardRightDelo(11);
            _deposit = new CardRightDelo(12);
            _addFiles = new CardRightDelo(13);
            _readFiles = new CardRightDelo(14);
            _updFiles = new CardRightDelo(15);
            _delFiles = new CardRightDelo(16);
            _viewResol = new CardRightDelo(17);
            _sevSend = new CardRightDelo(18);
            _editArRcValue = new CardRightDelo(19);
            _editRefRubric = new CardRightDelo(20);
            _editRefLink = new CardRightDelo(21);
            _sdsSend = new CardRightDelo(22);
        }

        #endregion

        /// <summary>
        /// Typed as CardRightBase, so == against an instance from CardRightBase.GetInstance
        /// compares numbers and matches even if an override instance has replaced the registry
        /// entry.
        /// </summary>
        public static CardRightBase RegDoc => _regDoc;
        public static CardRightBase Search => _search;
        public static CardRightBase EditRc => _editRc;
        public static CardRightBase DelRc => _delRc;
        public static CardRightBase ForwardRc => _forwardRc;
        public static CardRightBase Reports => _reports;
        public static CardRightBase RemarkDoc => _remarkDoc;
        public static CardRightBase WDelo => _wDelo;
        public static CardRightBase AcquaintanceRc => _acquaintanceRc;
        public static CardRightBase Email => _email;
        public static CardRightBase MarkSend => _markSend;
        public static CardRightBase Deposit => _deposit;
        public static CardRightBase AddFiles => _addFiles;
        public static CardRightBase ReadFiles => _readFiles;
        public static CardRightBase UpdFiles => _updFiles;
        public static CardRightBase DelFiles => _delFiles;
        public static CardRightBase ViewResol => _viewResol;
        public static CardRightBase SevSend => _sevSend;
        public static CardRightBase EditArRcValue => _editArRcValue;
        public static CardRightBase EditRefRubric => _editRefRubric;
        public static CardRightBase EditRefLink => _editRefLink;
        public static CardRightBase SdsSend => _sdsSend;
    }
}
