using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDeliveryCl : IKeyedEntity
{
}

public class DeliveryCl : KeyedEntity, IDeliveryCl
{
}
