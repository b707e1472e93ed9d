using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDgFileCategory : IKeyedEntity
{
    long? IsnFileCategory { get; set; }

    long? IsnDocgroup { get; set; }

    IDocgroupCl DocgroupCl { get; set; }
}

[PrimaryKey(nameof(IsnFileCategory), nameof(IsnDocgroup))]
internal class DgFileCategory : KeyedEntity, IDgFileCategory
{
    public long? IsnFileCategory { get; set; }

    public long? IsnDocgroup { get; set; }

    [ForeignKey(nameof(IsnDocgroup))]
    public DocgroupCl DocgroupCl { get; set; }

    IDocgroupCl IDgFileCategory.DocgroupCl { get => DocgroupCl; set => DocgroupCl = (DocgroupCl)value; }
}
