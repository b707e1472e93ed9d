using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IBankRecvisit : IKeyedEntity
{
    long? IsnBankRecv { get; set; }
}

internal class BankRecvisit : KeyedEntity, IBankRecvisit
{
    public long? IsnBankRecv { get; set; }
}
