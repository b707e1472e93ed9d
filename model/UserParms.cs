using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserParms : IKeyedEntity
{
    long? IsnUserOwner { get; set; }

    string ParmName { get; set; }

    string ParmValue { get; set; }

    string ParmGroup { get; set; }
}

[PrimaryKey(nameof(IsnUserOwner), nameof(ParmName))]
internal class UserParms : KeyedEntity, IUserParms
{
    public long? IsnUserOwner { get; set; }

    public string ParmName { get; set; }

    public string ParmValue { get; set; }

    public string ParmGroup { get; set; }
}
