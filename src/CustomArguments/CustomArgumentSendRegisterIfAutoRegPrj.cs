namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// Аргумент пользовательского метода отправки  автоматического регистрируемого  регистрационного документа
    /// </summary>
    public class CustomArgumentSendRegisterIfAutoRegPrj
    {
    }
}
