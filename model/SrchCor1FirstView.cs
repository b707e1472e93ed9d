using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISrchCor1FirstView : IKeyedEntity
{
}

internal class SrchCor1FirstView : KeyedEntity, ISrchCor1FirstView
{
}
