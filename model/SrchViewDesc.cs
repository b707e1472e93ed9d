using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISrchViewDesc : IKeyedEntity
{
}

public class SrchViewDesc : KeyedEntity, ISrchViewDesc
{
}
