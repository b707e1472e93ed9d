/*
 * Maps a Forward row keyed by IsnForward that refers to a DocRc through IsnDoc. It also carries
 * IsnUser, KindDoc, SendCardOnly and the three strings DueDep, DueCorresp and DueAdresat. EF Core
 * uses the concrete DocRc navigation, while IForward callers see it as IDocRc through an explicit
 * property.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IForward : IKeyedEntity
{
    long? IsnForward { get; set; }

    long? IsnDoc { get; set; }

    string DueDep { get; set; }

    string DueCorresp { get; set; }

    string DueAdresat { get; set; }

    long? IsnUser { get; set; }

    long? KindDoc { get; set; }

    IDocRc DocRc { get; set; }

    long? SendCardOnly { get; set; }
}

[Display(Name = "Forward_name", ResourceType = typeof(Resources))]
internal class Forward : KeyedEntity, IForward
{
    [Display(Name = "Forward_IsnForward_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnForward { get; set; }

    [Display(Name = "Forward_IsnDoc_name", ResourceType = typeof(Resources))]
    public long? IsnDoc { get; set; }

    [Display(Name = "Forward_DueDep_name", ResourceType = typeof(Resources))]
    public string DueDep { get; set; }

    [Display(Name = "Forward_DueCorresp_name", ResourceType = typeof(Resources))]
    public string DueCorresp { get; set; }

    [Display(Name = "Forward_DueAdresat_name", ResourceType = typeof(Resources))]
    public string DueAdresat { get; set; }

    [Display(Name = "Forward_IsnUser_name", ResourceType = typeof(Resources))]
    public long? IsnUser { get; set; }

    [Display(Name = "Forward_KindDoc_name", ResourceType = typeof(Resources))]
    public long? KindDoc { get; set; }

    /// <summary>
    /// IsnDoc is a nullable long, so EF Core treats this relationship as optional; a row whose
    /// IsnDoc is null simply has no DocRc.
    /// </summary>
    [ForeignKey(nameof(IsnDoc))]
    public DocRc DocRc { get; set; }

    /// <summary>
    /// The setter casts to DocRc, so an IDocRc of any other class throws InvalidCastException,
    /// while null clears the navigation.
    /// </summary>
    IDocRc IForward.DocRc { get => DocRc; set => DocRc = (DocRc)value; }

    [Display(Name = "Forward_SendCardOnly_name", ResourceType = typeof(Resources))]
    public long? SendCardOnly { get; set; }
}
