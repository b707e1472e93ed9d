namespace Briraria.Delo.Platform.Storage.Services;

/// <summary>
/// What the host does with a registration buffer message once a card has been registered from it
/// (the host registers it; without one nothing is done).
/// </summary>
public interface IFinalizeBufMessageAction
{
    Task FinalizeActionAsync(long id, long isnBufMessage);
}
