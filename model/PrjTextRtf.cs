namespace Briraria.Delo.Platform.Storage.Model;

/// <summary>
/// The RTF text of a project draft as a caller hands it over with the draft (PrjRc.TextRtf): the
/// text itself and the number of the version it belongs to (year, number, suffix).
/// </summary>
public class PrjTextRtf
{
    public string Text { get; set; }

    public long Year { get; set; }

    public string Num { get; set; }

    public string Suffix { get; set; }

    /// <summary>
    /// The text as a stream of its characters (UTF-8).
    /// </summary>
    public Stream Stream() => new MemoryStream(System.Text.Encoding.UTF8.GetBytes(Text ?? string.Empty));
}
