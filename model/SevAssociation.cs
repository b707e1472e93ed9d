using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISevAssociation : IKeyedEntity
{
}

internal class SevAssociation : KeyedEntity, ISevAssociation
{
}
