using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPrjNumcreation : IKeyedEntity
{
}

[Display(Name = "PrjNumcreation_name", ResourceType = typeof(Resources))]
internal class PrjNumcreation : KeyedEntity, IPrjNumcreation
{
}
