using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IObjTemplate : IKeyedEntity
{
}

internal class ObjTemplate : KeyedEntity, IObjTemplate
{
}
