using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDgFileConstraint : IKeyedEntity
{
}

internal class DgFileConstraint : KeyedEntity, IDgFileConstraint
{
}
