using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISrchViewDesc : IKeyedEntity
{
}

internal class SrchViewDesc : KeyedEntity, ISrchViewDesc
{
}
