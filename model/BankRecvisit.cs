using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IBankRecvisit : IKeyedEntity
{
}

internal class BankRecvisit : KeyedEntity, IBankRecvisit
{
}
