using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IClassifTagView : IKeyedEntity
{
}

public class ClassifTagView : KeyedEntity, IClassifTagView
{
}
