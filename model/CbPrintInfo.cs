using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ICbPrintInfo : IKeyedEntity
{
}

internal class CbPrintInfo : KeyedEntity, ICbPrintInfo
{
}
