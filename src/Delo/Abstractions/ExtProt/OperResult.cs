namespace Briraria.Delo.Abstractions.ExtProt;

/// <summary>
/// Whether the protocolled operation succeeded.
/// </summary>
public enum OperResult
{
    Success,
    Fail
}
