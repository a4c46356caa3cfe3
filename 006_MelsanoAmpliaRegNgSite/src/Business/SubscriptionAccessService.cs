using Melsano.AmpliaRegNg.Api;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace Melsano.AmpliaRegNg.Site.Business;

public class SubscriptionAccessService(AppDbContext dbContext, SubscriptionAccessRepository subscriptionAccessRepository,
    IOptions<AppGeneralConfig> appGeneralConfig, EntitiesRepository entitiesRepository, RequestContext requestContext)
{
    private bool hasCoordinatorConflict(List<SubscriptionAccess> subAccesses, Subscription targetSub)
    {
        var subAccessesAg = subAccesses.Where(sa => sa.Roles.Contains(Roles.Coordinator));

        foreach (var subAccess in subAccessesAg)
        {
            switch (subAccess.Subscription)
            {
                case CertificationAuthority ca when targetSub is RegistrationAuthority ra && ra.CertificationAuthorityId == ca.Id:
                case RegistrationAuthority ra2 when targetSub is CertificationAuthority ca2 && ra2.CertificationAuthorityId == ca2.Id:
                // Two RAs conflict whenever the existing coordinator access also counts as Agent.
                case RegistrationAuthority ra3 when (targetSub is RegistrationAuthority ra4 && subAccess.IsAgent):
                    return true;
                case CertificationAuthority:
                case RegistrationAuthority:
                    break;
                default:
                    // A coordinator access on anything other than a CA or RA throws.
                    throw new InvalidCastException();
            }
        }

        return false;
    }

    /// <summary>
    /// Verify whether adding the role Agent and/or Coordinator to the agent
    /// will cause a roles conflict, depending on the value of EnableRolesConflict from AppGeneralConfig.
    /// Rules:
    /// - An agent cannot be Agent AND Coordinator in the same entity where they are not to begin with;
    /// - An agent cannot be Agent in a certain entity if they are Coordinator at an entity immediately above it, and vice-versa;
    /// - If the agent is an Agent anywhere, he cannot be Coordinator at any entity at or above his clearance level.
    /// </summary>
    /// <returns>True if there is a conflict, False otherwise.</returns>
    /// <remarks>This method treats roles such as ROOT, DIGITAL_CERTIFICATES and others as Agent role.</remarks>
    public bool HasRolesConflict(List<SubscriptionAccess> subAccesses, Subscription targetSub, IEnumerable<Roles> roles)
    {
        if (!appGeneralConfig.Value.EnableRolesConflict)
            return false;

        var adding_ag = roles.IsAgent();
        var adding_co = roles.IsCoordinator();

        if (!adding_ag && !adding_co)
            return false;

        var existingSub = subAccesses.FirstOrDefault(sa => sa.SubscriptionId == targetSub.Id);
        var alreadyBoth = existingSub != null && existingSub.IsAgent && existingSub.IsCoordinator;

        // Granting Agent and Coordinator together is a conflict unless the access already holds both.
        if (adding_ag && adding_co && !alreadyBoth)
            return true;

        // Check roles conflict with existing sub access (one already holding both keeps them)
        if (existingSub != null && !alreadyBoth && !existingSub.CanAddNewRoles(roles))
            return true;

        // Keeps only accesses whose chain ends at the same top CA as the target, leaving out the
        // target itself.
        subAccesses = subAccesses.FindAll(sa => sa.Subscription.PathToCA.Last() == targetSub.PathToCA.Last()
            && sa.SubscriptionId != targetSub.Id);

        if (adding_ag)
        {
            // Agent conflicts with any Coordinator access elsewhere in the same CA chain.
            if (subAccesses.Any(sa => sa.IsCoordinator))
                return true;
        }

        if (adding_co && hasCoordinatorConflict(subAccesses, targetSub))
            return true;

        return false;
    }

    public async Task<bool> HasRolesConflictAsync(Agent agent, Subscription targetSub, IEnumerable<Roles> roles)
    {
        // The cast lets service places load their RA. Status filtering runs in memory after
        // loading.
        var subAccesses = (await dbContext.SubscriptionAccess
            .Include(sa => ((ServicePlace)sa.Subscription).RegistrationAuthority)
            .Where(sa => sa.AgentId == agent.Id)
            .ToListAsync())
            .FindAll(sa => sa.Subscription.StatusCode != EnumEncoding.GetCode(SubscriptionStatus.Cancelled)
                        && sa.Subscription.StatusCode != EnumEncoding.GetCode(SubscriptionStatus.Deactivated));

        return HasRolesConflict(subAccesses, targetSub, roles);
    }

    /// <summary>
    /// This method retrieves an existing SubscriptionAccess or, if no current access exists, create a new one.
    /// </summary>
    /// <param name="updateNotResevedRolesOnly">Update the provided roles, ignoring the reseved roles</param>
    /// <returns>An <see cref="UpdateUserSubAccessFailure"/> if any failures ocurr.</returns>
    public async Task<UpdateUserSubAccessFailure?> UpdateAgentSubscriptionAccessAsync(Agent agent, Subscription subscription,
        IEnumerable<Roles> roles, bool allowRemoveLastCoordiantor = false, Melsano.AmpliaRegNg.Api.Contact.ContactData? contact = null,
        bool updateNotResevedRolesOnly = false)
    {
        var allSubAccesses = await dbContext.SubscriptionAccess
            .Include(sa => ((ServicePlace)sa.Subscription).RegistrationAuthority)
            .Where(sa => sa.AgentId == agent.Id)
            .ToListAsync();

        // This is taken from all accesses, including cancelled or deactivated ones, so such an
        // access is reused rather than duplicated.
        var sb = allSubAccesses.FirstOrDefault(sa => sa.SubscriptionId == subscription.Id);

        var subAccesses = allSubAccesses
            .FindAll(sa => sa.Subscription.StatusCode != EnumEncoding.GetCode(SubscriptionStatus.Cancelled)
                        && sa.Subscription.StatusCode != EnumEncoding.GetCode(SubscriptionStatus.Deactivated));

        // The conflict check sees the caller's roles before the reserved-role merge, so reserved
        // roles carried over from the access are not checked.
        if (HasRolesConflict(subAccesses, subscription, roles))
            return UpdateUserSubAccessFailure.RolesConflict;

        if (updateNotResevedRolesOnly)
        {
            // Despite its name, this list holds the caller's roles that are not reserved; the
            // reserved roles come from the existing access instead.
            var reservedRoles = roles.Where(r => !Constants.ReservedRoles.Contains(r)).ToList();
            var subAccessReservedRoles = sb?.Roles.Where(r => Constants.ReservedRoles.Contains(r)) ?? [];
            // Reserved roles from the caller are dropped and those already on the access are kept.
            // For example, an access holding reserved role R, updated with [reserved S, plain X],
            // ends with [X, R].
            roles = reservedRoles.Concat(subAccessReservedRoles);
        }

        if (subscription is Authority)
        {
            var coordinatorCount = await subscriptionAccessRepository.CountCoordinatorsAsync(subscription.Id, agent.Id);
            // Dropping Coordinator is refused when the count is zero, unless
            // allowRemoveLastCoordiantor is set.
            if (!roles.Contains(Roles.Coordinator) && !allowRemoveLastCoordiantor && coordinatorCount == 0)
                return UpdateUserSubAccessFailure.AuthorityMustHaveCoordinator;

            if (roles.Contains(Roles.Coordinator) && coordinatorCount > 1)
                return UpdateUserSubAccessFailure.AgentIsUniqueCoordinator;
        }

        if (sb == null)
        {
            sb = subscriptionAccessRepository.Create(subscription, agent, roles);

            entitiesRepository.AddEvent(requestContext.Agent, EventTypes.AddRelationship, agent.EntityType, agent.Id,
                new SubscriptionSpecifier(subscription.Id), "Granted roles: " + EnumFlags.JoinAsString(roles), null, null);
        }
        else
        {
            sb.Roles = roles;

            // Roles are assigned before the changes are read, so the event records the new roles.
            entitiesRepository.AddEvent(requestContext.Agent, EventTypes.EditRelationship, agent.EntityType, agent.Id,
                new SubscriptionSpecifier(subscription.Id), null, null,
                entitiesRepository.GetEntityChanges(sb));
        }

        // Contact fields are set after the event is built, so they are not part of its change
        // list.
        if (contact != null)
        {
            sb.AlternativeEmailAddress = contact.AlternativeEmailAddress;
            sb.AlternativePhone = contact.AlternativePhone;
            sb.EmailAddress = contact.EmailAddress;
            sb.Phone = contact.Phone;
        }

        return null;
    }
}
