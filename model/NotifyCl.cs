using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface INotifyCl : IKeyedEntity
{
}

public class NotifyCl : KeyedEntity, INotifyCl
{
}
