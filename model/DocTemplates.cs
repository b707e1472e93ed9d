using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Blob;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDocTemplates : IKeyedEntity
{
    long? IsnTemplate { get; set; }

    Handle Filecontents { get; set; }

    long? Weight { get; set; }

    string NameTemplate { get; set; }

    string DepartmentDue { get; set; }

    long? KindTemplate { get; set; }

    string Category { get; set; }

    string Name { get; set; }

    string SaveAs { get; set; }

    string Categories { get; set; }

    string DueOwner { get; set; }
}

internal class DocTemplates : KeyedEntity, IDocTemplates
{
    public long? IsnTemplate { get; set; }

    public Handle Filecontents { get; set; }

    public long? Weight { get; set; }

    public string NameTemplate { get; set; }

    public string DepartmentDue { get; set; }

    public long? KindTemplate { get; set; }

    public string Category { get; set; }

    public string Name { get; set; }

    public string SaveAs { get; set; }

    public string Categories { get; set; }

    public string DueOwner { get; set; }
}
