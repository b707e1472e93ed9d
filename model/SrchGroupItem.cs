using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISrchGroupItem : IKeyedEntity
{
}

internal class SrchGroupItem : KeyedEntity, ISrchGroupItem
{
}
