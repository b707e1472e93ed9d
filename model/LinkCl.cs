using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ILinkCl : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? Weight { get; set; }

    long? LinkDir { get; set; }

    string LinkType { get; set; }
}

internal class LinkCl : KeyedEntity, ILinkCl
{
    public long? IsnLclassif { get; set; }

    public long? Weight { get; set; }

    public long? LinkDir { get; set; }

    public string LinkType { get; set; }
}
