using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IVisaTypeCl : IKeyedEntity
{
}

internal class VisaTypeCl : KeyedEntity, IVisaTypeCl
{
}
