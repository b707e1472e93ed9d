using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IBufReceiptCount : IKeyedEntity
{
}

internal class BufReceiptCount : KeyedEntity, IBufReceiptCount
{
}
