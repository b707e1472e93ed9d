namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// Аргумент пользовательского метода измененния статуса документа, который указывает какие UserParms игнорировать
    /// </summary>
    public class CustomArgumentSkipUserParms
    {
        // UserParms, которые надо проигнорировать
        public string[] Parms { get; set; }
    }
}
