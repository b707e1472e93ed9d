/*
 * Declares an entity that adds no members to KeyedEntity; other assemblies see it only through the
 * public interface, since the class is internal.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IBufReceiptCount : IKeyedEntity
{
}

[Display(Name = "BufReceiptCount_name", ResourceType = typeof(Resources))]
internal class BufReceiptCount : KeyedEntity, IBufReceiptCount
{
}
