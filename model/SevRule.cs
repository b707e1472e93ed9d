using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISevRule : IKeyedEntity
{
}

internal class SevRule : KeyedEntity, ISevRule
{
}
