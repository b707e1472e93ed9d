/*
 * Limits a query over custom storage records to those whose ValueId matches one of a set of SQL
 * LIKE patterns, and the set grows with the user's rights. The patterns are turned into an
 * expression tree that ORs EF.Functions.Like calls. That filter is then applied to the source
 * query through ModifyQueryInsidePaging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage.Extensions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;


namespace Briraria.Delo.Platform.Storage.Services.Rights.QueryCheckers;

public class CustomStorageQueryRightsChecker : BaseQueryRightsChecker
{
    public CustomStorageQueryRightsChecker(IServiceProvider serviceProvider, User user) : base(serviceProvider, user)
    {
    }

    protected override void AddRightsCheckInner<T>(QueryContext<T> context)
    {
        // Neither entry contains %, so LIKE matches these two ValueIds exactly, and every user
        // gets them.
        var lookForValueIdPrefixes = new List<string> { "DeloWeb.Hotkeys", "DeloWeb.Hotkeys.Default" };
        if (User.HasDeloRight(AbsoluteRightDelo.Admin))
        {
            lookForValueIdPrefixes.Add("EnabledGroups%");
            lookForValueIdPrefixes.Add("DaemonJsonConfig%");
            lookForValueIdPrefixes.Add("CurrentAppHost%");
            lookForValueIdPrefixes.Add("%.Stats.%");
        }

        // && binds tighter than ||, so this needs either Admin with the OrganizList tech right, or
        // AddOrganization with the EditOrganization flag equal to '1'.
        if (User.HasDeloRight(AbsoluteRightDelo.Admin) && User.HasTechRight(TechRightDelo.OrganizList) ||
            User.HasDeloRight(AbsoluteRightDelo.AddOrganization) && User.GetDeloRightFlag(AbsoluteRightDelo.EditOrganization) == '1')
        {
            lookForValueIdPrefixes.Add("Briraria.Delo.OrganizFromPortal.Settings%");
        }

        var customStorage = Expression.Parameter(typeof(ICustomStorage));
        var testMember = Expression.Property(customStorage, "ValueId");
        // The list always holds at least the two hotkey entries, so index 0 exists. For patterns
        // A, B and C, the loop builds C || (B || A).
        Expression body = MakeLikeExpression(lookForValueIdPrefixes[0], testMember);
        for (int i = 1; i < lookForValueIdPrefixes.Count; i++)
        {
            body = Expression.OrElse(MakeLikeExpression(lookForValueIdPrefixes[i], testMember), body);
        }
        var selector = Expression.Lambda<Func<ICustomStorage, bool>>(body, customStorage);
        // The filtered query replaces context.Source after being cast back to IQueryable<T>.
        context.Source = (context.Source as IQueryable<ICustomStorage>)
            .ModifyQueryInsidePaging(cs =>
                                     cs.Where(selector)) as IQueryable<T>;
    }

    /// <summary>
    /// Builds a call to the four-argument DbFunctionsExtensions.Like overload (functions, match
    /// expression, pattern, escape character), found by reflection, which EF translates to SQL
    /// LIKE.
    /// </summary>
    private MethodCallExpression MakeLikeExpression(string prefix, Expression member)
    {
        var likeMethodName = nameof(DbFunctionsExtensions.Like);
        var functionsMember = Expression.Property(null, typeof(EF), nameof(EF.Functions));
        var functionsMethod = typeof(DbFunctionsExtensions).GetMethod(likeMethodName,
            BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null,
            new[] { typeof(DbFunctions), typeof(string), typeof(string), typeof(string) }, null);
        // With backslash as escape character, a literal % or _ in a pattern would need a preceding
        // backslash.
        var escapeChar = Expression.Constant("\\");
        var prefixConst = Expression.Constant(prefix);
        return Expression.Call(functionsMethod, functionsMember, member, prefixConst, escapeChar);
    }
}
