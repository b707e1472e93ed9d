using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ILinkCl : IKeyedEntity
{
}

internal class LinkCl : KeyedEntity, ILinkCl
{
}
