using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IVisaTypeCl : IKeyedEntity
{
}

public class VisaTypeCl : KeyedEntity, IVisaTypeCl
{
}
