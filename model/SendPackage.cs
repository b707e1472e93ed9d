using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISendPackage : IKeyedEntity
{
}

internal class SendPackage : KeyedEntity, ISendPackage
{
}
