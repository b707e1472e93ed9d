using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPrjRc : IKeyedEntity
{
    long? IsnPrj { get; set; }

    IArPrjValue ArPrjValue { get; set; }

    long? IsnPrjBatch { get; set; }

    long? PrjStage { get; set; }

    long? CurrentFlag { get; set; }

    long? Securlevel { get; set; }

    string DueDocgroup { get; set; }

    long? IsnPrjStage { get; set; }

    ICollection<IPrjVisaSign> PrjVisaSigns { get; set; }

    string FreeNum { get; set; }

    DateTime PrjDate { get; set; }

    long? PrjVersion { get; set; }

    ICollection<IPrjExec> PrjExecs { get; set; }

    ICollection<IPrjRefRubric> PrjRefRubrics { get; set; }

    ICollection<IPrjRefSend> PrjRefSends { get; set; }

    ISecurityCl SecurityCl { get; set; }

    IDosPrj DosPrj { get; set; }

    long? EDocument { get; set; }

    long? IsnNomenkl { get; set; }

    long? IsnDocvid { get; set; }

    string Consists { get; set; }

    string Annotat { get; set; }

    string Note { get; set; }

    ICollection<IRefLink> RefLinks { get; set; }

    DateTime? PlanDate { get; set; }

    string RegNumber { get; set; }

    long? IsnPrjDoc { get; set; }
}

internal class PrjRc : KeyedEntity, IPrjRc
{
    [Key]
    public long? IsnPrj { get; set; }

    public ArPrjValue ArPrjValue { get; set; }

    IArPrjValue IPrjRc.ArPrjValue { get => ArPrjValue; set => ArPrjValue = (ArPrjValue)value; }

    public long? IsnPrjBatch { get; set; }

    public long? PrjStage { get; set; }

    public long? CurrentFlag { get; set; }

    public long? Securlevel { get; set; }

    public string DueDocgroup { get; set; }

    public long? IsnPrjStage { get; set; }

    public List<PrjVisaSign> PrjVisaSigns { get; set; } = new();

    ICollection<IPrjVisaSign> IPrjRc.PrjVisaSigns { get => new CollectionAdapter<PrjVisaSign, IPrjVisaSign>(PrjVisaSigns); set => PrjVisaSigns = value?.Cast<PrjVisaSign>().ToList(); }

    public string FreeNum { get; set; }

    public DateTime PrjDate { get; set; }

    public long? PrjVersion { get; set; }

    [InverseProperty("PrjRc")]
    public List<PrjExec> PrjExecs { get; set; } = new();

    ICollection<IPrjExec> IPrjRc.PrjExecs { get => new CollectionAdapter<PrjExec, IPrjExec>(PrjExecs); set => PrjExecs = value?.Cast<PrjExec>().ToList(); }

    [InverseProperty("PrjRc")]
    public List<PrjRefRubric> PrjRefRubrics { get; set; } = new();

    ICollection<IPrjRefRubric> IPrjRc.PrjRefRubrics { get => new CollectionAdapter<PrjRefRubric, IPrjRefRubric>(PrjRefRubrics); set => PrjRefRubrics = value?.Cast<PrjRefRubric>().ToList(); }

    [InverseProperty("PrjRc")]
    public List<PrjRefSend> PrjRefSends { get; set; } = new();

    ICollection<IPrjRefSend> IPrjRc.PrjRefSends { get => new CollectionAdapter<PrjRefSend, IPrjRefSend>(PrjRefSends); set => PrjRefSends = value?.Cast<PrjRefSend>().ToList(); }

    [ForeignKey(nameof(Securlevel))]
    public SecurityCl SecurityCl { get; set; }

    ISecurityCl IPrjRc.SecurityCl { get => SecurityCl; set => SecurityCl = (SecurityCl)value; }

    public DosPrj DosPrj { get; set; }

    IDosPrj IPrjRc.DosPrj { get => DosPrj; set => DosPrj = (DosPrj)value; }

    public long? EDocument { get; set; }

    public long? IsnNomenkl { get; set; }

    public long? IsnDocvid { get; set; }

    public string Consists { get; set; }

    public string Annotat { get; set; }

    public string Note { get; set; }

    [ForeignKey("IsnRefDoc")]
    public List<RefLink> RefLinks { get; set; } = new();

    ICollection<IRefLink> IPrjRc.RefLinks { get => new CollectionAdapter<RefLink, IRefLink>(RefLinks); set => RefLinks = value?.Cast<RefLink>().ToList(); }

    public DateTime? PlanDate { get; set; }

    public string RegNumber { get; set; }

    public long? IsnPrjDoc { get; set; }
}
