namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// Внутренний аргумент пользовательского метода регистрации документа, созданного  из PRJ,
    /// версия API  не должна меняться в текущем положении (отсутствовать в списке бизнес-методов)
    /// </summary>
    internal class CustomArgumentRegisterDocFromPrjInternal
    {
    }

    /// <summary>
    /// Аргумент пользовательского метода регистрации документа без проверок, созданного  из PRJ,
    /// </summary>
    internal class CustomArgumentRegisterDocFromPrjWithNoCheck
    {
    }

    /// <summary>
    /// Only the project key travels with this argument; the internal classes above carry no data
    /// and act by their type alone.
    /// </summary>
    public class CustomArgumentRegisterDocFromPrj
    {
        /// <summary>
        /// Подготовленный к регистрации PRJ,    из которого создается  документ
        /// </summary>
        public long isnPrj { get; set; }
    }
}
