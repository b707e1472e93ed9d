using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDepReestrType : IKeyedEntity
{
}

internal class DepReestrType : KeyedEntity, IDepReestrType
{
}
