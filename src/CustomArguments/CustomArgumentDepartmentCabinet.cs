using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// Каскад на ветке: подразделение - <br />
    ///     (зам) - ответственное подразделение, архивные папки, ДЛ<br/>
    /// </summary>
    public class CustomArgumentDepartmentCabinet
    {
        /// <summary>
        /// clearCabinet and moveCabinet are independent switches for the cascade.
        /// </summary>
        public bool clearCabinet { get; set; }

        public bool moveCabinet { get; set; }
    }
}
