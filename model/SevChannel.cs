using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISevChannel : IKeyedEntity
{
}

internal class SevChannel : KeyedEntity, ISevChannel
{
}
