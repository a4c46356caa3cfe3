/*
 * Reads the access rows that link users and applications to a subscription, lists a subscription's
 * users and document creators page by page, and adds new access rows. When parent integration is
 * enabled, user lists come from the parent system through the helper rather than the local Users
 * table, while application creators still come from the local database. Most reads count an access
 * row as membership only when its role flags are nonzero. The create methods only add the new row
 * to the context, so it is stored when the caller saves.
 */
using Melsano.Spa.Api;
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Api.Users;
using Melsano.Spa.Engine;
using Melsano.Signer.Api.Authorization;
using Melsano.Signer.Site.ParentIntegration;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Organizations;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using UserModel = Melsano.Signer.Api.Users.UserModel;

namespace Melsano.Signer.Site.Business.Repositories;

public class SubscriptionAccessRepository
{
    private const int DefaultPageSize = 100;

    private readonly AppDbContext dbContext;
    private readonly ModelConverter mc;
    private readonly ParentIntegrationHelper parentIntegrationHelper;
    private readonly SubscriptionCache subscriptionCache;
    private readonly IdentifierScopeConfig identifierScopeConfig;
    private readonly SocialNameConfig socialNameConfig;

    public SubscriptionAccessRepository(
        AppDbContext dbContext,
        ModelConverter mc,
        ParentIntegrationHelper parentIntegrationHelper,
        SubscriptionCache subscriptionCache,
        IOptions<IdentifierScopeConfig> identifierScopeConfig,
        IOptions<SocialNameConfig> socialNameConfig
    )
    {
        this.dbContext = dbContext;
        this.mc = mc;
        this.parentIntegrationHelper = parentIntegrationHelper;
        this.subscriptionCache = subscriptionCache;
        // Both option values are read once here, so the repository keeps the values it got when it
        // was built.
        this.identifierScopeConfig = identifierScopeConfig.Value;
        this.socialNameConfig = socialNameConfig.Value;
    }

    /// <summary>
    /// Matches users holding at least one access row for this subscription with nonzero role flags;
    /// Include loads each matched user's access rows along with the user.
    /// </summary>
    private IQueryable<User> selectSubscriptionUser(
        Guid subscriptionId
    )
        => dbContext.Users
            .Include(u => u.AppSubscriptions)
            .Where(u => u.AppSubscriptions.Any(sa => sa.SubscriptionId == subscriptionId && sa.RoleFlags != 0));

    public async Task<PaginatedSearchResponse<OrganizationUserModel>> SelectBySubscriptionIdPaginatedAsync(
        Guid id,
        PaginatedSearchParams searchParams
    )
    {
        // With integration on, the parent's page and total count are returned as they come, and
        // the search parameters are passed through unchanged.
        if (parentIntegrationHelper.IsIntegrationEnabled())
        {
            var items = await parentIntegrationHelper.GetUsersAsync(new SubscriptionSpecifier(id), searchParams);
            var organizationUsers = items.Items.Select(pu => mc.ToOrganizationUser(pu, id));
            return new PaginatedSearchResponse<OrganizationUserModel>(organizationUsers, items.TotalCount);
        }

        // Ordering by name before Skip/Take keeps pages stable. The count runs on the filtered
        // query before paging, so with 45 matches, Offset 20 and Limit 10 it returns users 21 to
        // 30 and a total of 45.
        var query = selectSubscriptionUser(id)
            .OrderBy(u => u.Name)
            .WithSearchTerm(searchParams.Q, identifierScopeConfig.IsDefaultIdentifierSearchable(), socialNameConfig.Enabled);
        var count = await query.CountAsync();
        var users = await query
            .Skip(searchParams.Offset)
            .Take(searchParams.Limit)
            .ToListAsync();

        return new PaginatedSearchResponse<OrganizationUserModel>(users.Select(i =>
            mc.ToOrganizationUser(i, id, considerSignerPromotion: false)), count);
    }

    public Task<PaginatedSearchResponse<DocumentCreatorModel>> SelectDocumentCreatorsPaginatedAsync(
        Guid subscriptionId,
        PaginatedSearchParams searchParams
    )
    {
        // Wraps the single id in a one-element collection so both overloads share one path.
        return SelectDocumentCreatorsPaginatedAsync([subscriptionId], searchParams);
    }

    public async Task<PaginatedSearchResponse<DocumentCreatorModel>> SelectDocumentCreatorsPaginatedAsync(
        IReadOnlyCollection<Guid> subscriptionIds,
        PaginatedSearchParams searchParams
    )
    {
        if (parentIntegrationHelper.IsIntegrationEnabled())
            return await selectParentDocumentCreatorsPaginatedAsync(subscriptionIds, searchParams);

        // Users and applications are joined into one name-ordered query, so counting and paging
        // run in the database over both kinds together. Each user appears once because the user
        // query tests all subscriptions with a single Any.
        var query = selectUserCreators(subscriptionIds, searchParams.Q)
            .Concat(selectApplicationCreators(subscriptionIds, searchParams.Q))
            .OrderBy(c => c.Name);

        var count = await query.CountAsync();
        var users = await query
            .Skip(searchParams.Offset)
            .Take(searchParams.Limit)
            .ToListAsync();

        return new PaginatedSearchResponse<DocumentCreatorModel>(users, count);
    }

    private async Task<PaginatedSearchResponse<DocumentCreatorModel>> selectParentDocumentCreatorsPaginatedAsync(
        IReadOnlyCollection<Guid> subscriptionIds,
        PaginatedSearchParams searchParams)
    {
        // The results of several subscriptions are merged in memory, so each subscription is asked
        // for its first Offset + Limit entries, starting at zero, and the window is cut after
        // merging. With Offset 20 and Limit 10, each subscription is asked for 30 users.
        var parentSearchParams = new PaginatedSearchParams
        {
            Q = searchParams.Q,
            Offset = 0,
            Limit = searchParams.Offset + searchParams.Limit
        };

        // Keyed by user id, so a user returned by several subscriptions is kept once; TryAdd keeps
        // the first occurrence.
        var users = new Dictionary<Guid, DocumentCreatorModel>();
        var parentUsersTotal = 0;
        var parentUsersFetched = 0;

        foreach (var subscriptionId in subscriptionIds)
        {
            var parentUsers = await parentIntegrationHelper
                .GetUsersAsync(new SubscriptionSpecifier(subscriptionId), parentSearchParams);

            parentUsersTotal += parentUsers.TotalCount;

            // Entries without an id are dropped and not counted as fetched, but the parent's
            // TotalCount still includes them.
            foreach (var u in parentUsers.Items
                .Where(u => u.Id.HasValue))
            {
                parentUsersFetched++;
                users.TryAdd(u.Id!.Value, new DocumentCreatorModel
                {
                    Id = u.Id.Value,
                    Name = u.Name
                });
            }
        }

        // Application creators are loaded in full, without paging, so the merge can place them by
        // name among the fetched users.
        var applicationCreators = await selectApplicationCreators(subscriptionIds, searchParams.Q).ToListAsync();

        var page = users.Values
            .Concat(applicationCreators)
            .OrderBy(c => c.Name)
            .Skip(searchParams.Offset)
            .Take(searchParams.Limit)
            .ToList();

        // Duplicates seen among the fetched users are taken off the summed totals. Two
        // subscriptions with 5 users each, all fetched, and 3 users shared give users.Count 7 and
        // parentCountRest 3, so the total is 10 - 3 plus the application count. Only duplicates
        // inside the fetched windows are seen.
        var parentCountRest = parentUsersFetched - users.Count;
        return new PaginatedSearchResponse<DocumentCreatorModel>(
            page,
            parentUsersTotal - parentCountRest + applicationCreators.Count);
    }

    private IQueryable<DocumentCreatorModel> selectUserCreators(
        IReadOnlyCollection<Guid> subscriptionIds,
        string? q
    )
    {
        // Yields one row per user who holds nonzero role flags in any of the given subscriptions,
        // then narrows it by the search term.
        return dbContext.Users
            .Where(u => u.AppSubscriptions.Any(sa => subscriptionIds.Contains(sa.SubscriptionId) && sa.RoleFlags != 0))
            .WithSearchTerm(q, identifierScopeConfig.IsDefaultIdentifierSearchable(), socialNameConfig.Enabled)
            .Select(u => new DocumentCreatorModel
            {
                Id = u.Id,
                Name = u.Name,
                IsIntegration = false
            });
    }

    private IQueryable<DocumentCreatorModel> selectApplicationCreators(
        IReadOnlyCollection<Guid> subscriptionIds,
        string? q)
    {
        // Soft-deleted applications and applications with no subscription are left out.
        var query = dbContext.Applications
            .Where(a => a.SubscriptionId.HasValue
                        && subscriptionIds.Contains(a.SubscriptionId.Value)
                        && !a.IsDeleted);

        // A null or empty term applies no name filter; otherwise the name must contain the term.
        if (!string.IsNullOrEmpty(q))
            query = query.Where(a => a.Name.Contains(q));

        return query.Select(a => new DocumentCreatorModel
        {
            Id = a.Id,
            Name = a.Name,
            IsIntegration = true
        });
    }

    /// <summary>
    /// The subscription's accesses that hold a role, as models (agent, subscription, roles).
    /// </summary>
    public async Task<List<SubscriptionAccessModel>> SelectBySubscriptionIdAsync(Guid subscriptionId)
    {
        // The roles are read from the loaded entities, so the mapping runs in memory after the
        // query.
        var accesses = await dbContext.SubscriptionAccess
            .Where(sa => sa.SubscriptionId == subscriptionId && sa.RoleFlags != 0)
            .ToListAsync();
        return accesses.Select(sa => new SubscriptionAccessModel
        {
            AgentId = sa.AgentId,
            SubscriptionId = sa.SubscriptionId,
            Roles = sa.Roles.ToList()
        }).ToList();
    }

    public async Task<SubscriptionAccess?> SelectBySubscriptionAndUserIdAsync(Guid subscriptionId, Guid userId)
    {
        // No role filter is applied, so a row with zero role flags is still returned; null means
        // no row exists.
        return await dbContext.SubscriptionAccess
            .FirstOrDefaultAsync(sa => sa.SubscriptionId == subscriptionId && sa.AgentId == userId);
    }

    public async Task<User?> SelectUserBySubscriptionAndUserIdAsync(Guid subscriptionId, Guid userId)
    {
        // Null when the user has no access row with nonzero flags in this subscription.
        return await selectSubscriptionUser(subscriptionId)
            .FirstOrDefaultAsync(u => u.Id == userId);
    }

    public async Task<int> CountAdministratorsAsync(Guid subscriptionId, Guid? excludedUserId = null)
    {
        // A row counts when all bits of the administrator flag are set, whatever other roles it
        // holds. The optional exclusion leaves out one user, so the count gives the other
        // administrators.
        var adminFlag = Roles.SubscriptionAdministrator.ToFlag();
        var query = dbContext.SubscriptionAccess
            .Where(a => a.SubscriptionId == subscriptionId && (a.RoleFlags & adminFlag) == adminFlag);
        if (excludedUserId.HasValue)
        {
            query = query.Where(a => a.AgentId != excludedUserId.Value);
        }
        return await query.CountAsync();
    }

    public SubscriptionAccess CreateAsAdmin(Subscription subscription, Guid agentId)
    {
        return Create(subscription, agentId, [Roles.SubscriptionAdministrator]);
    }

    public SubscriptionAccess Create(Subscription subscription, Guid agentId, IEnumerable<Roles> roles)
    {
        // Setting the Subscription navigation rather than an id lets a subscription that is not
        // yet saved be linked; the key is filled in when the context saves.
        var access = new SubscriptionAccess
        {
            Subscription = subscription,
            AgentId = agentId,
            Roles = roles
        };

        // Add only starts tracking the row; nothing is written until the caller saves the context.
        dbContext.SubscriptionAccess.Add(access);
        return access;
    }
}
