using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISecurityCl : IKeyedEntity
{
    long? Securlevel { get; set; }

    long? Weight { get; set; }

    string SecIndex { get; set; }

    long? Deleted { get; set; }

    long? Confidentional { get; set; }
}

internal class SecurityCl : KeyedEntity, ISecurityCl
{
    [Key]
    public long? Securlevel { get; set; }

    public long? Weight { get; set; }

    public string SecIndex { get; set; }

    public long? Deleted { get; set; }

    public long? Confidentional { get; set; }
}
