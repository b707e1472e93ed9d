using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISupportInfo : IKeyedEntity
{
}

internal class SupportInfo : KeyedEntity, ISupportInfo
{
}
