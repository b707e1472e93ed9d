namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// Аргумент пользовательского метода регистрации документа из БУФ
    /// </summary>
    public class CustomArgumentRegisterFromBufMessage
    {
        /// <summary>
        /// ISN Буфера  регистрации
        /// </summary>
        public long IsnBufMessage { get; set; }

        /// <summary>
        /// ID Буфера  регистрации
        /// </summary>
        internal long? Id { get; set; }
    }
}
