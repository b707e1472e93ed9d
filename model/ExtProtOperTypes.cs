using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IExtProtOperTypes : IKeyedEntity
{
}

internal class ExtProtOperTypes : KeyedEntity, IExtProtOperTypes
{
}
