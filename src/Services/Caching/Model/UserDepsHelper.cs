/*
 * Answers access questions over a user's list of Due paths, which are dot-terminated hierarchical
 * codes such as "0.1.2.". Matches can be exact, an ancestor entry with Deep 1, a root entry "0."
 * with Deep 1, or a prefix in either direction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;

namespace Briraria.Delo.Platform.Storage.Services.Caching.Model;

public class UserDepsHelper(IReadOnlyList<IUserDep> userDeps)
{
    private IReadOnlyList<IUserDep> _userDeps = userDeps;

    public bool Any => _userDeps.Any();

    public bool HasDueRightEqual(string due) => _userDeps.BinaryAny(due, "Due");

    public bool HasDueRight(string due)
    {
        // Needs at least one entry. A root "0." entry with Deep 1 grants every due.
        if (_userDeps[0] is { Due: "0.", Deep: 1 })
            return true;

        if (_userDeps.BinaryAny(due, "Due"))
            return true;
        
        var dueParts = due.Split('.');
        if (dueParts.Length < 4) 
            return false;
        
        // For "0.1.2.3." the parts are 0,1,2,3 and an empty last part, so the loop checks "0.1."
        // and "0.1.2."; the root and the due itself are not checked here.
        for (var i = 2; i < dueParts.Length - 1; i++)
        {
            var parentDue = string.Join(".", (IEnumerable<string>)new ArraySegment<string>(dueParts, 0, i)) + ".";
            var userDep = _userDeps.BinarySearch(parentDue, "Due");
            if (userDep is { Deep: 1 })
                return true;
        }

        return false;
    }

    public bool HasDueRightAcl(string due)
    {
        // Prefix in either direction: due "0.1." matches entry "0.1.2.", and due "0.1.2." matches
        // entry "0.1.".
        return _userDeps.Any(ud => due.StartsWith(ud.Due) || ud.Due.StartsWith(due));
    }

    public IUserDep? GetUserDepNearestParentDue(string due)
    {
        var userDep = _userDeps.BinarySearch(due, "Due");
        if (userDep != null)
            return userDep;

        var dueParts = due.Split('.');
        if (dueParts.Length > 3)
        {
            // Walks from the nearest ancestor upward, so for "0.1.2.3." it tries "0.1.2." before
            // "0.1.".
            for (var i = dueParts.Length - 2; i >= 2; i--)
            {
                var parentDue = string.Join(".", (IEnumerable<string>)new ArraySegment<string>(dueParts, 0, i)) + ".";
                userDep = _userDeps.BinarySearch(parentDue, "Due");
                if (userDep is { Deep: 1 })
                    return userDep;
            }
        }

        if (_userDeps[0] is { Due: "0.", Deep: 1 })
            return _userDeps[0];

        return null;
    }
}
