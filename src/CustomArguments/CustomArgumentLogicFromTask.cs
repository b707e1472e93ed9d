namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// Marks a save made by the logic of a process task (its visa/sign record, its executor row),
    /// so the logic of those rows knows the change comes from the task and not from the user.
    /// </summary>
    public class CustomArgumentLogicFromTask
    {
    }
}
