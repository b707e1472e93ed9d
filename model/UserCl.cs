using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserCl : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    string DeloRights { get; set; }

    string TechRights { get; set; }

    string StreamScanRights { get; set; }

    string AvSystems { get; set; }

    string Due { get; set; }

    long? Deleted { get; set; }

    string SurnamePatron { get; set; }

    string IsSecurAdm { get; set; }

    string DueDep { get; set; }

    string ClassifName { get; set; }
}

internal class UserCl : KeyedEntity, IUserCl
{
    [Key]
    public long? IsnLclassif { get; set; }

    public string DeloRights { get; set; }

    public string TechRights { get; set; }

    public string StreamScanRights { get; set; }

    public string AvSystems { get; set; }

    public string Due { get; set; }

    public long? Deleted { get; set; }

    public string SurnamePatron { get; set; }

    public string IsSecurAdm { get; set; }

    public string DueDep { get; set; }

    public string ClassifName { get; set; }
}
