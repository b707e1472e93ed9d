namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// Внутренний аргумент пользовательского метода возврата проекта, созданного из РК + ЭФ,
    /// версия API  не должен меняться в текущем положении (отсутствовать в списке бизнес-методов)
    /// </summary>
    internal class CustomArgumentReturnPrjRcInner
    {
    }
}
