/*
 * Holds the three stream scan rights, numbered 1 to 3, as singletons that Init creates and
 * registers under StreamScanRightBase. The properties return null until Init has run once, and a
 * second Init throws.
 */
namespace Briraria.Delo.Platform.Storage.Helpers.Rights
{
    public sealed class StreamScanRightDelo : StreamScanRightBase
    {
        #region Fields

        private static StreamScanRightDelo _run;
        private static StreamScanRightDelo _adm;
        private static StreamScanRightDelo _printBarcode;

        #endregion

        StreamScanRightDelo(int right) : base(right)
        { }

        #region Public methods

        public static void Init()
        {
            _run = new StreamScanRightDelo(1);
            _adm = new StreamScanRightDelo(2);
            _printBarcode = new StreamScanRightDelo(3);
        }

        #endregion

        public static StreamScanRightBase Run => _run;
        public static StreamScanRightBase Adm => _adm;
        public static StreamScanRightBase PrintBarcode => _printBarcode;
    }
}
