using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IReestrtypeCl : IKeyedEntity
{
}

public class ReestrtypeCl : KeyedEntity, IReestrtypeCl
{
}
