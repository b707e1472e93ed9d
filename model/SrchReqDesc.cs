using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISrchReqDesc : IKeyedEntity
{
}

[Display(Name = "SrchReqDesc_name", ResourceType = typeof(Resources))]
internal class SrchReqDesc : KeyedEntity, ISrchReqDesc
{
}
