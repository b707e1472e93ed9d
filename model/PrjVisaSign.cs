using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPrjVisaSign : IKeyedEntity
{
    long? IsnPrj { get; set; }

    VisaSignKind? Kind { get; set; }

    string DuePerson { get; set; }

    IDepartment PersonDepartment { get; set; }

    long? IsnPrjVisaSign { get; set; }

    long? Weight { get; set; }

    IPrjRc PrjRc { get; set; }

    DateTime? RepDate { get; set; }

    string RepText { get; set; }

    long? IsnVisaType { get; set; }

    IVisaTypeCl VisaTypeCl { get; set; }

    VisaSignSignType? SignType { get; set; }

    long? WaitFlag { get; set; }
}

internal class PrjVisaSign : KeyedEntity, IPrjVisaSign
{
    public long? IsnPrj { get; set; }

    public VisaSignKind? Kind { get; set; }

    public string DuePerson { get; set; }

    [ForeignKey(nameof(DuePerson))]
    public Department PersonDepartment { get; set; }

    IDepartment IPrjVisaSign.PersonDepartment { get => PersonDepartment; set => PersonDepartment = (Department)value; }

    [Key]
    public long? IsnPrjVisaSign { get; set; }

    public long? Weight { get; set; }

    [ForeignKey(nameof(IsnPrj))]
    public PrjRc PrjRc { get; set; }

    IPrjRc IPrjVisaSign.PrjRc { get => PrjRc; set => PrjRc = (PrjRc)value; }

    public DateTime? RepDate { get; set; }

    public string RepText { get; set; }

    public long? IsnVisaType { get; set; }

    [ForeignKey(nameof(IsnVisaType))]
    public VisaTypeCl VisaTypeCl { get; set; }

    IVisaTypeCl IPrjVisaSign.VisaTypeCl { get => VisaTypeCl; set => VisaTypeCl = (VisaTypeCl)value; }

    public VisaSignSignType? SignType { get; set; }

    public long? WaitFlag { get; set; }
}
