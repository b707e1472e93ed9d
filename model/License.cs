using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.Licensing;

/// <summary>
/// The licence record of the system (its keys get no temporary-key mapping).
/// </summary>
public interface ILicense : IKeyedEntity
{
}
