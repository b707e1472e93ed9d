using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IContact : IKeyedEntity
{
}

internal class Contact : KeyedEntity, IContact
{
}
