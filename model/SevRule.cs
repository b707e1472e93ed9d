using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISevRule : IKeyedEntity
{
}

public class SevRule : KeyedEntity, ISevRule
{
}
