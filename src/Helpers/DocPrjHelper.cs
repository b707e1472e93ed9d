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
}
