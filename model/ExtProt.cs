/*
 * Maps a record of one operation. It holds when the operation happened, the machine, the user id
 * and name, the process, and the object and parent object, each given as a kind string plus a
 * numeric id. It also holds the operation name, its result, a result comment and a DbModeRec
 * string.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IExtProt : IKeyedEntity
{
    string DbModeRec { get; set; }

    /// <summary>
    /// The property's type is DateTime? rather than DateTime, so inside this class the bare name
    /// DateTime in an expression binds to the property. Code added here that needs members of
    /// System.DateTime must qualify the type.
    /// </summary>
    DateTime? DateTime { get; set; }

    string Machine { get; set; }

    string UserId { get; set; }

    string UserName { get; set; }

    string Process { get; set; }

    string KindObject { get; set; }

    long? IsnObject { get; set; }

    string KindParentObject { get; set; }

    long? IsnParentObject { get; set; }

    string OperName { get; set; }

    string OperResult { get; set; }

    string ResultComment { get; set; }
}

[Display(Name = "ExtProt_name", ResourceType = typeof(Resources))]
internal class ExtProt : KeyedEntity, IExtProt
{
    [Display(Name = "ExtProt_DbModeRec_name", ResourceType = typeof(Resources))]
    public string DbModeRec { get; set; }

    [Display(Name = "ExtProt_DateTime_name", ResourceType = typeof(Resources))]
    public DateTime? DateTime { get; set; }

    [Display(Name = "ExtProt_Machine_name", ResourceType = typeof(Resources))]
    public string Machine { get; set; }

    [Display(Name = "ExtProt_UserId_name", ResourceType = typeof(Resources))]
    public string UserId { get; set; }

    [Display(Name = "ExtProt_UserName_name", ResourceType = typeof(Resources))]
    public string UserName { get; set; }

    [Display(Name = "ExtProt_Process_name", ResourceType = typeof(Resources))]
    public string Process { get; set; }

    /// <summary>
    /// KindObject and KindParentObject are strings here, while EvntFeed and EvntQueueItem hold
    /// KindObject as a long. Values cannot be compared across these types without a conversion.
    /// </summary>
    [Display(Name = "ExtProt_KindObject_name", ResourceType = typeof(Resources))]
    public string KindObject { get; set; }

    [Display(Name = "ExtProt_IsnObject_name", ResourceType = typeof(Resources))]
    public long? IsnObject { get; set; }

    [Display(Name = "ExtProt_KindParentObject_name", ResourceType = typeof(Resources))]
    public string KindParentObject { get; set; }

    [Display(Name = "ExtProt_IsnParentObject_name", ResourceType = typeof(Resources))]
    public long? IsnParentObject { get; set; }

    [Display(Name = "ExtProt_OperName_name", ResourceType = typeof(Resources))]
    public string OperName { get; set; }

    [Display(Name = "ExtProt_OperResult_name", ResourceType = typeof(Resources))]
    public string OperResult { get; set; }

    [Display(Name = "ExtProt_ResultComment_name", ResourceType = typeof(Resources))]
    public string ResultComment { get; set; }
}
