using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IStatusExecCl : IKeyedEntity
{
}

internal class StatusExecCl : KeyedEntity, IStatusExecCl
{
}
