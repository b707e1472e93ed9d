using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDgFileConstraint : IKeyedEntity
{
}

public class DgFileConstraint : KeyedEntity, IDgFileConstraint
{
}
