using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDepReestrType : IKeyedEntity
{
}

[Display(Name = "DepReestrType_name", ResourceType = typeof(Resources))]
internal class DepReestrType : KeyedEntity, IDepReestrType
{
}
