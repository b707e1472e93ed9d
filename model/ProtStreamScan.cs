using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IProtStreamScan : IKeyedEntity
{
}

internal class ProtStreamScan : KeyedEntity, IProtStreamScan
{
}
