using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISupportInfo : IKeyedEntity
{
}

public class SupportInfo : KeyedEntity, ISupportInfo
{
}
