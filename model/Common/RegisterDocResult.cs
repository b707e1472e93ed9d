namespace Briraria.Delo.Platform.Storage.Model.Common;

/// <summary>
/// The card that an operation registered.
/// </summary>
public interface IRegisterDocResult
{
    long? IsnDoc { get; }
}

public class RegisterDocResult : IRegisterDocResult
{
    public long? IsnDoc { get; set; }
}
