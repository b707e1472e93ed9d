namespace Briraria.Delo.Platform.Storage.Model;

/// <summary>
/// Names of the properties of a process task, for the code that asks an entry which fields changed.
/// </summary>
public static class ProcessTaskFieldNames
{
    public const string IsnTaskStatus = nameof(IProcessTask.IsnTaskStatus);

    public const string IsnExec = nameof(IProcessTask.IsnExec);
}
