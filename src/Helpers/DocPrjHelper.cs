using Briraria.Delo.Platform.Storage.Model;

namespace Briraria.Delo.Platform.Storage.Helpers;

/// <summary>
/// Tells registration cards from projects by the kind number that links and files keep for the
/// object they belong to or point at.
/// </summary>
public static class DocPrjHelper
{
    /// <summary>
    /// True for the three kinds of registration card (1, 2, 3).
    /// </summary>
    public static bool IsDocRcKindDoc(long? kindDoc)
        => kindDoc == (long)LinkedDocType.Incoming || kindDoc == (long)LinkedDocType.Outgoing || kindDoc == (long)LinkedDocType.Internal;

    /// <summary>
    /// True for a project card (7).
    /// </summary>
    public static bool IsPrjRcKindDoc(long? kindDoc)
        => kindDoc == (long)LinkedDocType.Task;

    /// <summary>
    /// The description a link shows of the card it points at: the card's number, its date and
    /// the name of its docgroup ("12/3 of 14.12.2026 (Letters)").
    /// </summary>
    public static string GetLinkDescription(string? freeNum, DateTime? date, string? docgroupName)
    {
        var text = freeNum ?? string.Empty;
        if (date.HasValue)
        {
            text += $" of {date.Value:dd.MM.yyyy}";
        }
        if (!string.IsNullOrEmpty(docgroupName))
        {
            text += $" ({docgroupName})";
        }
        return text.Trim();
    }
}
