using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// Изменение согласования при типовом согласовании на шаге проверка ведущим
    /// </summary>
    public class CustomArgumentAutoEndorseParent
    {
        /// <summary>
        /// Этап согласования
        /// </summary>
        public long? isnPrjVisaSign { get; set; }

        /// <summary>
        /// Тип согласования
        /// </summary>
        public long? isnVisaType { get; set; }

        /// <summary>
        /// Ininitalize
        /// </summary>
        /// <param name="isnPrjVisaSign">Код визируемого проекта документа</param>
        /// <param name="isnVisaType">Код типа согласования</param>
        public CustomArgumentAutoEndorseParent(long? isnPrjVisaSign, long? isnVisaType)
        {
            // Both values may be null.
            this.isnPrjVisaSign = isnPrjVisaSign;
            this.isnVisaType = isnVisaType;
        }
    }
}
