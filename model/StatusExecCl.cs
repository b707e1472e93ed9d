using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IStatusExecCl : IKeyedEntity
{
}

public class StatusExecCl : KeyedEntity, IStatusExecCl
{
}
