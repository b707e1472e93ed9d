using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ILinkCl : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? Weight { get; set; }

    string LinkDir { get; set; }

    string LinkType { get; set; }
}

internal class LinkCl : KeyedEntity, ILinkCl
{
    public long? IsnLclassif { get; set; }

    public long? Weight { get; set; }

    public string LinkDir { get; set; }

    public string LinkType { get; set; }
}
