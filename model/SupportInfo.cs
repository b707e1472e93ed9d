using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISupportInfo : IKeyedEntity
{
}

[Display(Name = "SupportInfo_name", ResourceType = typeof(Resources))]
internal class SupportInfo : KeyedEntity, ISupportInfo
{
}
