/*
 * Admits a user holding at least one role in the document's subscription, after the base class has
 * admitted owners and document managers; no code is needed.
 */
using System.Linq;
using System.Threading.Tasks;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Entities;

namespace Melsano.Signer.Site.Services.DocumentAccessValidationHandlers.Handlers;

public class ParticipateInOrganizationAccessHandler(SubscriptionAccessRepository subscriptionAccessRepository, RoleAuthorizationService roleAuthorizationService) : SubscriptionScopedAccessValidationHandler(subscriptionAccessRepository, roleAuthorizationService)
{
    public override bool RequiresAccessCode => false;

    protected override Task<bool> ValidateForSubscriptionMemberAsync(Document document, User? currentUser, string? code, SubscriptionAccess access)
    {
        return Task.FromResult(access != null && access.Roles.Any());
    }
}
