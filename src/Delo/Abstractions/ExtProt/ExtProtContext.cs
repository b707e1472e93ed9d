namespace Briraria.Delo.Abstractions.ExtProt;

/// <summary>
/// Who and which process the rows written meanwhile are attributed to, instead of the request's user
/// and application.
/// </summary>
public class ExtProtContext
{
    public long? IsnUser { get; set; }

    public string? Process { get; set; }
}
