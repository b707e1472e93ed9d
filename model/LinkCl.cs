using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ILinkCl : IKeyedEntity
{
}

public class LinkCl : KeyedEntity, ILinkCl
{
}
