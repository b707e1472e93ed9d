using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IClassifTagView : IKeyedEntity
{
}

internal class ClassifTagView : KeyedEntity, IClassifTagView
{
}
