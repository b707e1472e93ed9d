/*
 * Caches organizations from OrganizCls with their Contacts, keyed by the organization's Due
 * string. GetFunc loads one organization and its contacts without tracking, then ties the node id
 * and each contact id to that Due through AddAltCacheKey. GetAltFunc maps a node id back to a Due.
 * GetContactAsync first resolves a contact id to its organization's Due through a separate "##"
 * cache entry, then picks the contact out of the cached organization.
 */
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.AppCache;
using LazyCache;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Services.Caching;

public class OrganizContactCachingService
    : BaseMultiObjectAdditionalCachingService<IDataContext, IDataContextCaching, IOrganizCl, string, long?>
{
    public OrganizContactCachingService(BaseCachingServiceDependencies deps)
        : base(deps, _entityInterfaces)
    {
    }

    protected override TimeSpan DefaultSlidingExpiration { get; } = TimeSpan.FromHours(12);
    protected override string ServiceName { get; } = "IOrganizCl-IContact";


    protected override async Task<IOrganizCl> GetFunc(
        IDataContextCaching dbContext,
        string due,
        CancellationToken cancellationToken
    )
    {
        // Returns null when no organization has this Due; SingleOrDefaultAsync throws if more than
        // one does.
        var org = await dbContext.OrganizCls
            .Where(p => p.Due == due)
            .AsNoTracking()
            .SingleOrDefaultAsync(cancellationToken: cancellationToken);
        if (org == null) return null;

        var contacts = await dbContext.Contacts
            .Where(f => f.IsnOrganiz == org.IsnNode)
            .AsNoTracking()
            .ToListAsync(cancellationToken: cancellationToken);
        // Linking both ways lets a contact returned by GetContactAsync reach its organization
        // without another query.
        contacts.ForEach(p => p.OrganizCl = org);
        org.Contacts = contacts;

        AddAltCacheKey(org.IsnNode, due);
        foreach (var c in contacts) AddAltCacheKey(c.IsnContact, due);

        return org;
    }


    protected override async Task<string> GetAltFunc(
        IDataContextCaching dbContext,
        long? isnNode,
        CancellationToken cancellationToken
    )
    {
        return await dbContext.OrganizCls
            .Where(p => p.IsnNode == isnNode)
            .Select(p => p.Due)
            .SingleOrDefaultAsync(cancellationToken: cancellationToken);
    }

    #region Public Methods

    public async Task<IOrganizCl> GetOrganizAsync(string due, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrEmpty(due)) return null;

        return await GetOrAddAsync(due, cancellationToken);
    }


    public async Task<IOrganizCl> GetOrganizAsync(long? isnNode, CancellationToken cancellationToken = default)
    {
        if (!isnNode.HasValue) return null;

        return await GetOrAddAsync(isnNode, cancellationToken);
    }


    public async Task<IContact> GetContactAsync(long? isnContact, CancellationToken cancellationToken = default)
    {
        if (!isnContact.HasValue) return null;

        // On a miss for this "##" key, GetContactFunc queries the Due of the contact's
        // organization, which is then cached with AltCacheKeyPolicy.
        var altCacheKey = "##" + GetCacheKey(null, isnContact);

        var due = await LazyCache.GetOrAddAsync(
            altCacheKey,
            GetContactFunc(isnContact, cancellationToken),
            AltCacheKeyPolicy
        );
        if (due == null) return null;

        // Null when the organization is gone or no longer lists that contact.
        return (await GetOrAddAsync(due, cancellationToken))?
            .Contacts
            .FirstOrDefault(p => p.IsnContact == isnContact);
    }


    private Func<Task<string>> GetContactFunc(
        long? isnContact,
        CancellationToken cancellationToken
    )
    {
        return async () =>
        {
            // The factory is given no context, so it opens its own scope, which is disposed after
            // the query; an unknown contact yields a null Due.
            using var scope = ServiceScopeFactory.CreateScope();
            var dbContext = scope.ServiceProvider.GetRequiredService<IDataContextCaching>();

            return await dbContext.Contacts
                .Where(p => p.IsnContact == isnContact)
                .Select(p => p.OrganizCl.Due)
                .SingleOrDefaultAsync(cancellationToken: cancellationToken);
        };
    }

    #endregion


    #region Private Fields

    /// <summary>
    /// Entity interface names for the base constructor, each with a property name and a flag;
    /// IContact pairs with IsnOrganiz and true, IOrganizCl with Due and false.
    /// </summary>
    private static readonly Dictionary<string, (string, bool)> _entityInterfaces = new()
    {
        { nameof(IOrganizCl), ("Due", false) },
        { nameof(IContact), ("IsnOrganiz", true) }
    };

    #endregion
}
