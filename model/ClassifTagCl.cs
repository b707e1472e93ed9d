using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IClassifTagCl : IKeyedEntity
{
}

public class ClassifTagCl : KeyedEntity, IClassifTagCl
{
}
