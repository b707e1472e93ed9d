using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IReestrtypeCl : IKeyedEntity
{
}

internal class ReestrtypeCl : KeyedEntity, IReestrtypeCl
{
}
