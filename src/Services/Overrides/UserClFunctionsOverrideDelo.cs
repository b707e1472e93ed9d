/*
 * A rights override that adds the send-registry right to any given set of absolute rights, and
 * reports no valid check-rights type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briraria.Delo.Platform.Storage.Helpers.Rights;

namespace Briraria.Delo.Platform.Storage.Services.Overrides;

public class UserClFunctionsOverrideDelo : IUserClFunctionsOverride
{
    #pragma warning disable 618
    [Obsolete("Используйте метод с AbsoluteRightBase")]
    public virtual IEnumerable<AbsoluteRight> GetUnlimitZoneOfAbsoluteRights(IEnumerable<AbsoluteRight> rights)
    {
        // Union returns distinct items, so duplicates in rights are dropped and SendRegistry
        // appears once even if it is already present.
        return rights.Union(new HashSet<AbsoluteRight>(){ AbsoluteRight.SendRegistry });
    }
    #pragma warning restore 618

    public virtual IEnumerable<AbsoluteRightBase> GetUnlimitZoneOfAbsoluteRights(IEnumerable<AbsoluteRightBase> rights)
    {
        return rights.Union(new HashSet<AbsoluteRightBase>(){ AbsoluteRightDelo.SendRegistry });
    }

    /// <summary>
    /// Returns an empty string, while IsValidCheckRightsType rejects every input.
    /// </summary>
    public virtual string GetCheckRightsType()
    {
        return "";
    }

    public virtual bool IsValidCheckRightsType(string right)
    {
        return false;
    }
}
