using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISecurityCl : IKeyedEntity
{
}

internal class SecurityCl : KeyedEntity, ISecurityCl
{
}
