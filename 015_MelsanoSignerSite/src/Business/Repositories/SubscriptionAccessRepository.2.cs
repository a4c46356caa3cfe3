/*
 * Reads and writes subscription membership. User listings come from the parent integration when it
 * is enabled; otherwise they come from local users holding a non-zero role mask on the
 * subscription. Both paths return pages of OrganizationUserModel. Single-access lookups, an admin
 * counter that can leave one agent out, and Create/CreateAsAdmin, which add SubscriptionAccess
 * rows to the context without saving, complete the file.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Authorization;
using Melsano.Signer.Api.Organizations;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.ParentIntegration;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Signer.Site.Business.Repositories;

public class SubscriptionAccessRepository
{
    private const int DefaultPageSize = 100;
    private readonly AppDbContext dbContext;
    private readonly ModelConverter mc;
    private readonly ParentIntegrationHelper parentIntegrationHelper;
    private readonly SubscriptionCache subscriptionCache;

    public SubscriptionAccessRepository(
        AppDbContext dbContext,
        ModelConverter mc,
        ParentIntegrationHelper parentIntegrationHelper,
        SubscriptionCache subscriptionCache)
    {
        this.dbContext = dbContext;
        this.mc = mc;
        this.parentIntegrationHelper = parentIntegrationHelper;
        this.subscriptionCache = subscriptionCache;
    }

    /// <summary>
    /// Retorna IQueryable de usuários da subscription.
    /// </summary>
    private IQueryable<User> selectSubscriptionUser(Guid subscriptionId) => dbContext.Users
        .Include(u => u.AppSubscriptions)
        .Where(u => u.AppSubscriptions.Any(sa => sa.SubscriptionId == subscriptionId && sa.RoleFlags != 0));

    /// <summary>
    /// Busca paginada por Subscription (usuários com acesso).
    /// </summary>
    public async Task<PaginatedSearchResponse<OrganizationUserModel>> SelectBySubscriptionIdPaginatedAsync(Guid id, PaginatedSearchParams searchParams)
    {
        // When the integration is enabled, the local database is not queried at all. Both the page
        // and the total come from the parent.
        if (parentIntegrationHelper.IsIntegrationEnabled()) // relationship with parent integration
        {
            var paginatedUsers = await parentIntegrationHelper.GetUsersAsync(new SubscriptionSpecifier(id), searchParams);
            // The conversion is passed on as a deferred Select, so each item is converted when the
            // response enumerates it.
            var organizationUsers = paginatedUsers.Items.Select(pu => mc.ToOrganizationUser(pu, id));
            return new PaginatedSearchResponse<OrganizationUserModel>(organizationUsers, paginatedUsers.TotalCount);
        }

        // Only users holding a non-zero RoleFlags on this subscription count as members. Ordering
        // by name before paging keeps each page's contents deterministic.
        var query = selectSubscriptionUser(id)
            .OrderBy(u => u.Name)
            .WithSearchTerm(searchParams.Q);

        // The count is taken on the filtered query before Skip and Take, so it is the total number
        // of matches. For example, 250 matches with Offset 200 and Limit 100 return 50 items and a
        // count of 250.
        var count = await query.CountAsync();
        var queryUsers = await query
            .Skip(searchParams.Offset)
            .Take(searchParams.Limit)
            .ToListAsync();
        var data = queryUsers.Select(i => mc.ToOrganizationUser(i, id, false));

        return new PaginatedSearchResponse<OrganizationUserModel>(data, count);
    }

    /// <summary>
    /// Busca acesso específico de um usuário na subscription.
    /// </summary>
    public async Task<SubscriptionAccess?> SelectBySubscriptionAndUserIdAsync(Guid subscriptionId, Guid userId)
    {
        // Returns null when no row exists. Unlike SelectUserBySubscriptionAndUserIdAsync, it does
        // not filter on RoleFlags, so a row with zero roles is still returned.
        var subscriptionAccess = await dbContext.SubscriptionAccess
            .FirstOrDefaultAsync(sa => sa.SubscriptionId == subscriptionId && sa.AgentId == userId);

        return subscriptionAccess;
    }

    /// <summary>
    /// Busca usuário específico da subscription (incluindo navegação de acesso).
    /// </summary>
    public async Task<User?> SelectUserBySubscriptionAndUserIdAsync(Guid subscriptionId, Guid userId)
    {
        var user = await selectSubscriptionUser(subscriptionId)
            .FirstOrDefaultAsync(u => u.Id == userId);

        return user;
    }

    /// <summary>
    /// Conta quantos administradores (role Admin) existem na subscription.
    /// Pode excluir um agentId específico do cálculo.
    /// </summary>
    public async Task<int> CountAdministratorsAsync(Guid subscriptionId, Guid? excludedUserId = null)
    {
        // A row counts as admin when every bit of the admin flag is set, regardless of any other
        // roles in the mask.
        var adminFlag = EnumFlags.ToFlag(Roles.Admin);
        var query = dbContext.SubscriptionAccess
            .Where(a => a.SubscriptionId == subscriptionId &&
                       (a.RoleFlags & adminFlag) == adminFlag);

        // With an excluded agent, the result counts only the other admins. For example, a
        // subscription whose single admin is the excluded agent yields 0.
        if (excludedUserId != null)
        {
            query = query.Where(a => a.AgentId != excludedUserId.Value);
        }

        var count = await query.CountAsync();
        return count;
    }

    /// <summary>
    /// Cria entidade de acesso marcando como Admin.
    /// </summary>
    public SubscriptionAccess CreateAsAdmin(Subscription subscription, Guid agentId)
        => Create(subscription, agentId, [Roles.Admin]);

    /// <summary>
    /// Cria entidade de acesso com os roles informados, vinculada ao Subscription.
    /// </summary>
    public SubscriptionAccess Create(Subscription subscription, Guid agentId, IEnumerable<Roles> roles)
    {
        // Roles is assigned from the given enumerable. The row is linked through the Subscription
        // navigation rather than through an id.
        var subscriptionAccess = new SubscriptionAccess()
        {
            Subscription = subscription,
            AgentId = agentId,
            Roles = roles,
        };
        // The row is only tracked for insertion. It is persisted when the caller saves the
        // context.
        dbContext.SubscriptionAccess.Add(subscriptionAccess);

        return subscriptionAccess;
    }
}
