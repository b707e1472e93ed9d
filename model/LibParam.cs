using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ILibParam : IKeyedEntity
{
    long? IsnLibrary { get; set; }

    string ParamName { get; set; }

    string ParamValue { get; set; }

    ILibLibrary LibLibrary { get; set; }
}

[PrimaryKey(nameof(IsnLibrary), nameof(ParamName))]
internal class LibParam : KeyedEntity, ILibParam
{
    public long? IsnLibrary { get; set; }

    public string ParamName { get; set; }

    public string ParamValue { get; set; }

    [ForeignKey(nameof(IsnLibrary))]
    public LibLibrary LibLibrary { get; set; }

    ILibLibrary ILibParam.LibLibrary { get => LibLibrary; set => LibLibrary = (LibLibrary)value; }
}
