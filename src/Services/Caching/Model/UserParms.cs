/*
 * Per-user parameter set layered over the system parameters. Reads fall back to the system value
 * when the user has no own row. Writes either update the tracked user row or add a new one, which
 * takes its group from the system parameter. InitSysParmsAsync must run before any lookup of a
 * name the user lacks.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;

namespace Briraria.Delo.Platform.Storage.Services.Caching.Model;

public class UserParms : BaseParms
{
    private SysParms _sysParms = null!;
    protected long UserId;
        
    public UserParms()
    {
    }

    public UserParms(long userId, IReadOnlyDictionary<string, IUserParms> paramsByName) : base(paramsByName)
    {
        UserId = userId;
    }

    protected override void SetValue(IDataContext db, string parmName, string value)
    {
        if (!this.ParmsByName.TryGetValue(parmName, out var userParm))
        {
            // A name with no system parameter is rejected, so a user row is only created for a
            // known parameter.
            var sysParm = this._sysParms.Get(parmName);
            if (sysParm is null)
                throw new InvalidOperationException("Неизвестный параметр - " + parmName);

            var newParm = db.CreateUserParms();
            newParm.IsnUserOwner = UserId;
            newParm.ParmName = parmName;
            newParm.ParmGroup = sysParm.ParmGroup;
            newParm.ParmValue = value;
            // The new row is added to the context and not to ParmsByName; it is saved along with
            // the context's other changes.
            db.SetAddedState(newParm);
        }
        else
        {
            db.EnsureTracked(userParm);
            userParm.ParmValue = value;
        }
    }

    /// <summary>
    /// Loads the system parameters that SetValue and GetUserParm fall back on.
    /// </summary>
    public async Task InitSysParmsAsync(SysParmsCachingService sysParmsCachingService, CancellationToken cancellationToken = default)
    {
        _sysParms = await sysParmsCachingService.GetOrAddAsync(cancellationToken);
    }

    public override IUserParms? GetUserParm(string parmName)
    {
        if (!this.ParmsByName.TryGetValue(parmName, out var userParm))
            return this._sysParms.GetUserParm(parmName);
        return userParm;
    }
}
