using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISrchRequest : IKeyedEntity
{
}

internal class SrchRequest : KeyedEntity, ISrchRequest
{
}
