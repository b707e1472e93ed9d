namespace Briraria.Delo.Abstractions.ExtProt;

/// <summary>
/// One extended protocol row before it is written: the operation, the object (kind and key) and its
/// parent, with their descriptions. An empty object description is taken from the object catalogue
/// by kind when the row is written.
/// </summary>
public class ExtProtInfo
{
    public string? classifName;

    /// <summary>
    /// The object's key.
    /// </summary>
    public long? isn;

    /// <summary>
    /// The object's kind (its id in the object catalogue).
    /// </summary>
    public long kind;

    public string? objDesc;

    public ExtProtOperation Oper;

    public string? operDesc;

    public long? parentIsn;

    public string? parentObjDesc;

    public long? parentKind;
}
