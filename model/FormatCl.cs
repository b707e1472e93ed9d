using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IFormatCl : IKeyedEntity
{
}

internal class FormatCl : KeyedEntity, IFormatCl
{
}
