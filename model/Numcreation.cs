using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface INumcreation : IKeyedEntity
{
}

[Display(Name = "Numcreation_name", ResourceType = typeof(Resources))]
internal class Numcreation : KeyedEntity, INumcreation
{
}
