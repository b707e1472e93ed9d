using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface INotifyCl : IKeyedEntity
{
}

internal class NotifyCl : KeyedEntity, INotifyCl
{
}
