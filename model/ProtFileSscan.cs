using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IProtFileSscan : IKeyedEntity
{
}

internal class ProtFileSscan : KeyedEntity, IProtFileSscan
{
}
