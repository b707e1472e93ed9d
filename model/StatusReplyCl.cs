using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IStatusReplyCl : IKeyedEntity
{
}

internal class StatusReplyCl : KeyedEntity, IStatusReplyCl
{
}
