using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ILinkCl : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? Weight { get; set; }

    long? LinkDir { get; set; }

    string LinkType { get; set; }

    long? Deleted { get; set; }

    long? Transparent { get; set; }

    long IsnPareLink { get; set; }

    string LinkIndex { get; set; }
}

internal class LinkCl : KeyedEntity, ILinkCl
{
    [Key]
    public long? IsnLclassif { get; set; }

    public long? Weight { get; set; }

    public long? LinkDir { get; set; }

    public string LinkType { get; set; }

    public long? Deleted { get; set; }

    public long? Transparent { get; set; }

    public long IsnPareLink { get; set; }

    public string LinkIndex { get; set; }
}
