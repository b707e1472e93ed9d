namespace Briraria.Delo.Abstractions.ExtProt;

/// <summary>
/// Writes extended protocol rows, one or a batch with one result and message.
/// </summary>
public interface IExtProtWrite
{
    void Write(ExtProtInfo info, OperResult operResult, string? message = null);

    void WriteBuf(IEnumerable<ExtProtInfo> list, OperResult operResult, string? message = null);

    /// <summary>
    /// Sets the context of the following writes and returns the previous one.
    /// </summary>
    ExtProtContext? SetContext(ExtProtContext context);
}
