namespace Briraria.Delo.Platform.Storage
{
    /// <summary>
    /// The names under which lists are kept in the data context helper's prolonged cache; each
    /// is the name of the method that fills it, so two methods never share a list by chance.
    /// </summary>
    public static class DefaultHashKeyValues
    {
        public const string GetDocTemplatesAsync = nameof(GetDocTemplatesAsync);
    }
}
