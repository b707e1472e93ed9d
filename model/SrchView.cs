using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISrchView : IKeyedEntity
{
}

internal class SrchView : KeyedEntity, ISrchView
{
}
