using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISevAssociation : IKeyedEntity
{
}

public class SevAssociation : KeyedEntity, ISevAssociation
{
}
