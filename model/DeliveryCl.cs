using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDeliveryCl : IKeyedEntity
{
}

internal class DeliveryCl : KeyedEntity, IDeliveryCl
{
}
