namespace Briraria.Delo.Platform.Storage.Helpers.Rights
{
    /// <summary>
    /// The argument of a right that names the executor it is exercised for: the due of the
    /// person (a department entry).
    /// </summary>
    public class ExecutorIdArgument
    {
        public string Name => "ExecutorId";
    }
}
