/*
 * Declares an entity with no members beyond KeyedEntity, exposed to other assemblies only as
 * IClassifTagView.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IClassifTagView : IKeyedEntity
{
}

[Display(Name = "ClassifTagView_name", ResourceType = typeof(Resources))]
internal class ClassifTagView : KeyedEntity, IClassifTagView
{
}
