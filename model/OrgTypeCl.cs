using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IOrgTypeCl : IKeyedEntity
{
}

internal class OrgTypeCl : KeyedEntity, IOrgTypeCl
{
}
