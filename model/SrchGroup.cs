using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISrchGroup : IKeyedEntity
{
}

internal class SrchGroup : KeyedEntity, ISrchGroup
{
}
