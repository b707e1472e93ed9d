/*
 * Builds and caches one User aggregate per user id. GetFunc reads the user's classifier row and
 * stops with null if it is absent; otherwise it loads related rows from each user table by
 * IsnLclassif without change tracking. It then reshapes them into lookups by security level, Due
 * or function number, builds the user parameters, picks a home card and cabinet, and passes
 * everything to the User constructor. GetUserAsync takes an id directly or from claims, obtains
 * the User through the base GetOrAddAsync, then links its parameters to the cached system
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.AppCache;
using Briraria.Platform.Identity.Auth.Module.Extensions;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Services.Caching;

public class UserCachingService : BaseMultiObjectCachingService<IDataContext, IDataContextCaching, User, long>
{
    /// <summary>
    /// Used after every retrieval to complete the user's parameters with system parameters.
    /// </summary>
    private readonly SysParmsCachingService _sysParmsCachingService;

    public UserCachingService(BaseCachingServiceDependencies deps, SysParmsCachingService sysParmsCachingService)
        : base(deps, _entityInterfaces)
    {
        _sysParmsCachingService = sysParmsCachingService;
    }

    protected override string ServiceName => "User";

    protected override async Task<User> GetFunc(IDataContextCaching dbContext, long userId,
        CancellationToken cancellationToken)
    {
        // No classifier row means no such user, so the remaining queries are skipped.
        var userCl = await dbContext.UserCls
            .Where(p => p.IsnLclassif == userId)
            .AsNoTracking()
            .FirstOrDefaultAsync(cancellationToken);

        if (userCl is null)
        {
            return null;
        }

        var userSecurList = await dbContext.UserSecurs
            .Where(p => p.IsnLclassif == userId)
            .AsNoTracking()
            .ToListAsync(cancellationToken);
        // A null Securlevel is keyed as 0, so a null row and a level-0 row share a key, and any
        // two rows with the same key make ToDictionary throw.
        var userSecurs = userSecurList.ToDictionary(p => p.Securlevel ?? 0, p => p);
        var userFileSecurList = await dbContext.UserFilesecurs
            .Where(p => p.IsnLclassif == userId)
            .AsNoTracking()
            .ToListAsync(cancellationToken);
        var userFileSecurs = userFileSecurList.ToDictionary(p => p.Securlevel ?? 0, p => p);

        // Include loads each card's doc group links, and AsSplitQuery fetches them in a separate
        // query instead of one joined result. Cards are then keyed by Due, so two cards with the
        // same Due make ToDictionary throw.
        var userCardList = await dbContext.UserCards
            .Include(p => p.UserCardDocgroups)
            .Where(p => p.IsnLclassif == userId)
            .OrderBy(p => p.Due)
            .AsNoTracking()
            .AsSplitQuery()
            .ToListAsync(cancellationToken);
        var userCardsByDue = userCardList.ToDictionary(p => p.Due, p => p);

        // права доступа к группам документов пользователя
        var userDocgroupAccesses = await dbContext.UserDocgroupAccesses
            .Where(p => p.IsnLclassif == userId)
            .AsNoTracking()
            .ToListAsync(cancellationToken);

        // подразделение пользователя
        var userDepList = await dbContext.UserDeps
            .Where(p => p.IsnLclassif == userId)
            .AsNoTracking()
            .ToListAsync(cancellationToken);
        // Rows are grouped by FuncNum with null counted as 0, and each group is sorted by Due;
        // rows with FuncNum 1 and Dues "0.2." and "0.1." plus one with null FuncNum give key 1
        // holding "0.1." then "0.2.", and key 0.
        var userDepsByFuncNum = userDepList.GroupBy(p => p.FuncNum ?? 0)
            .ToDictionary(p => p.Key, p => (IReadOnlyList<IUserDep>)p.ToList().OrderBy(ord => ord.Due).ToList()
            );

        // сотрудники пользователя, разделённые по номеру функции
        var userTechList = await dbContext.UserTeches
            .Where(p => p.IsnLclassif == userId)
            .AsNoTracking()
            .ToListAsync(cancellationToken);
        var userTechByFuncNum = userTechList.GroupBy(p => p.FuncNum ?? 0)
            .ToDictionary(p => p.Key, p => (IReadOnlyList<IUserTech>)p.ToList().OrderBy(ord => ord.Due).ToList()
            );

        // организации пользователя, разделённые по номеру функции
        var userOrganizList = await dbContext.UserOrganizs
            .Where(p => p.IsnLclassif == userId)
            .AsNoTracking()
            .ToListAsync(cancellationToken);
        // Unlike departments and staff, organization groups keep the order the query returned.
        var userOrganizsByFuncNum =
            userOrganizList.GroupBy(p => p.FuncNum ?? 0)
                .ToDictionary(p => p.Key, p => (IReadOnlyList<IUserOrganiz>)p.ToList());

        // группы документов
        var userRightDocgroupsList = await dbContext.UserRightDocgroups
            .Where(p => p.IsnLclassif == userId)
            .AsNoTracking()
            .ToListAsync(cancellationToken);
        // Doc group rights are grouped the same way and likewise left unsorted.
        var userRightDocgroupsByFuncNum =
            userRightDocgroupsList.GroupBy(p => p.FuncNum ?? 0)
                .ToDictionary(p => p.Key, p => (IReadOnlyList<IUserRightDocgroup>)p.ToList());

        // пользовательские параметры пользователя
        var userParms = await UserParmsHelperService.CreateNewUserParmsAsync(dbContext, userId, cancellationToken);

        IUserCard homeCard = null;
        IUserCabinet homeCabinet = null;
        // With no cards, both homeCard and homeCabinet stay null. Otherwise the card with the
        // highest HomeCard value is taken.
        if (userCardsByDue.Count > 0)
        {
            homeCard = userCardsByDue.OrderByDescending(c => c.Value.HomeCard).First().Value;
            if (!string.IsNullOrEmpty(homeCard?.Due))
            {
                // The cabinet query runs only when that card has a non-empty Due; the cabinet with
                // the highest HomeCabinet value wins, or null if there is none.
                homeCabinet = (await Queries.UserCabinets(homeCard, dbContext).AsNoTracking().ToListAsync(cancellationToken))
                    .OrderByDescending(c => c.HomeCabinet).FirstOrDefault();
            }
        }

        return new User(userCl, userSecurs, userFileSecurs, userCardsByDue, userDocgroupAccesses, userDepsByFuncNum,
            userTechByFuncNum, userOrganizsByFuncNum, userRightDocgroupsByFuncNum, userParms, homeCard, homeCabinet);
    }

    /// <summary>
    /// A missing or empty id claim returns false with userId -1; a claim that does not parse as a
    /// long returns false with userId 0, because TryParse sets it to 0 on failure.
    /// </summary>
    public static bool TryGetUserId(ClaimsPrincipal user, out long userId)
    {
        userId = -1;
        var userIdString = user.GetUserIdRegular();
        if (!string.IsNullOrEmpty(userIdString))
        {
            if (long.TryParse(userIdString, out userId))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns null when the claims carry no usable id.
    /// </summary>
    public async Task<User> GetUserAsync(ClaimsPrincipal user, CancellationToken cancellationToken = default)
    {
        if (TryGetUserId(user, out var userId))
        {
            return await GetUserAsync(userId, cancellationToken);
        }

        return null;
    }

    public async Task<User> GetUserAsync(long userId, CancellationToken cancellationToken = default)
    {
        // The User comes from the base GetOrAddAsync; every non-null result, whether newly built
        // or already cached, has its parameters initialised with system parameters again.
        var result = await GetOrAddAsync(userId, cancellationToken);
        if (result != null)
        {
            await result.UserParms.InitSysParmsAsync(_sysParmsCachingService, cancellationToken);
        }
        return result;
    }

    /// <summary>
    /// Passed to the base constructor: it maps each entity interface name to the column that holds
    /// the user id, with nulls not allowed; user parameters use IsnUserOwner and the rest use
    /// IsnLclassif.
    /// </summary>
    private static readonly Dictionary<string, (string UserColumn, bool NullAllowed)> _entityInterfaces =
        new()
        {
            { (typeof(IUserCl).Name), ("IsnLclassif", false) },
            { (typeof(IUserSecur).Name), ("IsnLclassif", false) },
            { (typeof(IUserCard).Name), ("IsnLclassif", false) },
            { (typeof(IUserCardDocgroup).Name), ("IsnLclassif", false) },
            { (typeof(IUserCabinet).Name), ("IsnLclassif", false) },
            { (typeof(IUserDocgroupAccess).Name), ("IsnLclassif", false) },
            { (typeof(IUserDep).Name), ("IsnLclassif", false) },
            { (typeof(IUserTech).Name), ("IsnLclassif", false) },
            { (typeof(IUserOrganiz).Name), ("IsnLclassif", false) },
            { (typeof(IUserRightDocgroup).Name), ("IsnLclassif", false) },
            { (typeof(IUserParms).Name), ("IsnUserOwner", false) },
        };
}
