namespace Briraria.Delo.Platform.Storage.Model.Classes;

/// <summary>
/// A file that the file exchange gate hands over: its id in the gate's folder, its name, and for a
/// signature file the name of the file it signs (RefName).
/// </summary>
public class FileInfoFromFdulz
{
    /// <summary>
    /// The file's id: its name in the gate's folder.
    /// </summary>
    public string Id { get; set; }

    /// <summary>
    /// The file's own name.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// For a signature file, the name of the signed file.
    /// </summary>
    public string RefName { get; set; }
}
