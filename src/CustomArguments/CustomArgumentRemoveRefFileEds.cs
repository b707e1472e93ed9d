namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// Аргумент пользовательского метода удаления подписи и версии файла
    /// </summary>
    public class CustomArgumentRemoveRefFileEds
    {
        /// <summary>
        /// Paired with signature below to identify which file version the signature is removed
        /// from.
        /// </summary>
        public string content { get; set; }

        // ЭП, которую необходимо удалить
        public string signature { get; set; }
    }
}
