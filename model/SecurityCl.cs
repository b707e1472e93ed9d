using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISecurityCl : IKeyedEntity
{
}

public class SecurityCl : KeyedEntity, ISecurityCl
{
}
