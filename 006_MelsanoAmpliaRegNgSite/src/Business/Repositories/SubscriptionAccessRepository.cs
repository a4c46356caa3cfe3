/*
 * Queries and creates SubscriptionAccess rows, each linking one agent to one subscription with a
 * set of role flags. Lookups filter by subscription and agent id, either bare or with Agent and
 * Subscription loaded, and return null when no row matches. Role checks test bits in the RoleFlags
 * field. Create only adds a new row to the DbContext and leaves saving to the caller.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Spa.Api;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.AmpliaRegNg.Site.Business.Repositories
{
    public class SubscriptionAccessRepository
    {
        private readonly AppDbContext dbContext;
        public SubscriptionAccessRepository(AppDbContext dbContext)
        {
            this.dbContext = dbContext;
        }

        public async Task<SubscriptionAccess?> SelectBySubscriptionAndUserIdAsync(Guid subscriptionId, Guid userId)
        {
            // FirstOrDefaultAsync returns one row even if several match the pair, and null when
            // none does.
            var access = await dbContext.SubscriptionAccess
                .Where(sa => sa.SubscriptionId == subscriptionId && sa.AgentId == userId)
                .FirstOrDefaultAsync();

            return access;
        }

        public async Task<SubscriptionAccess?> SelectBySubscriptionAndUserIdWithIncludesAsync(Guid subscriptionId, Guid userId)
        {
            var access = await dbContext.SubscriptionAccess
                .Include(sa => sa.Agent)
                .Include(sa => sa.Subscription)
                .Where(sa => sa.SubscriptionId == subscriptionId && sa.AgentId == userId)
                .FirstOrDefaultAsync();

            return access;
        }

        /// <summary>
        /// Returns those agent IDs that have roles in a subscription from a given list of agent IDs.
        /// </summary>
        public async Task<List<Guid>> SelectAgentIdsWithRolesAsync(Guid subscriptionId, IEnumerable<Guid> agentIds)
        {
            var result = await dbContext.SubscriptionAccess
                .Where(sa => sa.SubscriptionId == subscriptionId && sa.RoleFlags != 0 && agentIds.Contains(sa.AgentId))
                .Select(sa => sa.AgentId)
                .Distinct()
                .ToListAsync();

            return result;
        }

        public async Task<int> CountCoordinatorsAsync(Guid subscriptionId, Guid? excludedUserId = null)
        {
            var coordinatorFlag = Roles.Coordinator.ToFlag();

            var query = dbContext.SubscriptionAccess
                .Where(a => a.SubscriptionId == subscriptionId && (a.RoleFlags & coordinatorFlag) == coordinatorFlag);

            // Passing excludedUserId leaves that agent out of the count; e.g. two coordinators
            // with one of them excluded yields 1.
            if (excludedUserId.HasValue)
            {
                query = query.Where(a => a.AgentId != excludedUserId.Value);
            }

            return await query.CountAsync();
        }

        public SubscriptionAccess CreateEmpty(Subscription subscription, Agent agent)
        {
            // Links the agent to the subscription with an empty role list. As with Create, nothing
            // is saved yet.
            return Create(subscription, agent, Array.Empty<Roles>());
        }

        public SubscriptionAccess Create(Subscription subscription, Agent agent, IEnumerable<Roles> roles)
        {
            var entity = new SubscriptionAccess
            {
                Subscription = subscription,
                AgentId = agent.Id,
                Roles = roles
            };

            // The entity is only tracked here and reaches the database when the caller saves the
            // DbContext.
            dbContext.SubscriptionAccess.Add(entity);

            return entity;
        }

    }
}
