namespace Briraria.Delo.Platform.Storage.Model;

/// <summary>
/// What a user may do with a session.
/// </summary>
public interface IWapiSessionAcl
{
    int CanTech { get; }
}

public class WapiSessionAcl : IWapiSessionAcl
{
    public int CanTech { get; set; }
}
