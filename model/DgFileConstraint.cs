using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDgFileConstraint : IKeyedEntity
{
    long? IsnDocgroup { get; set; }

    string Category { get; set; }
}

[PrimaryKey(nameof(IsnDocgroup), nameof(Category))]
internal class DgFileConstraint : KeyedEntity, IDgFileConstraint
{
    public long? IsnDocgroup { get; set; }

    public string Category { get; set; }
}
