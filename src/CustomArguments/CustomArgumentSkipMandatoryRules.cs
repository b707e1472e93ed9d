namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// Аргумент пользовательского метода измененния статуса документа, который указывает какие правила действительно игнорировать
    /// </summary>
    public class CustomArgumentSkipMandatoryRules
    {
        // Правила, которые надо проигнорировать
        public string[] rulesToSkip { get; set; }
    }
}
