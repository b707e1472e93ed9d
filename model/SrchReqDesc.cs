using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISrchReqDesc : IKeyedEntity
{
}

internal class SrchReqDesc : KeyedEntity, ISrchReqDesc
{
}
