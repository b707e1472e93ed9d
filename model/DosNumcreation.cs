using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDosNumcreation : IKeyedEntity
{
}

[Display(Name = "DosNumcreation_name", ResourceType = typeof(Resources))]
internal class DosNumcreation : KeyedEntity, IDosNumcreation
{
}
