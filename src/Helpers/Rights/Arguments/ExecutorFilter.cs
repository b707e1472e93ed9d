namespace Briraria.Delo.Platform.Storage.Helpers.Rights.Arguments
{
    /// <summary>
    /// Narrows the departments of a right to the executors named (their dues); none named
    /// restricts nothing.
    /// </summary>
    public class ExecutorFilter
    {
        public string[]? ExecutorIds { get; set; }
    }
}
