namespace Briraria.Delo.Abstractions.ExtProt;

/// <summary>
/// The operation that an extended protocol row records.
/// </summary>
public enum ExtProtOperation
{
    Login,
    Logout,
    Read,
    /// <summary>
    /// Viewing a record: the same operation as <see cref="Read"/>.
    /// </summary>
    View = Read,
    Create,
    Update,
    Delete,
    GetHistory,
    Search,
    CustomOper
}
