namespace Briraria.Delo.Platform.Storage.Model;

/// <summary>
/// One item of an operation's result protocol (a group operation's answer per card): its status
/// and the message that explains it.
/// </summary>
public interface IProtocolResultItem
{
    ResultStatusCategory StatusCategory { get; set; }

    string Message { get; set; }

    string MessageCode { get; set; }

    string SystemMessage { get; set; }
}
