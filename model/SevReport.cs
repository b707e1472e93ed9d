using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISevReport : IKeyedEntity
{
}

internal class SevReport : KeyedEntity, ISevReport
{
}
