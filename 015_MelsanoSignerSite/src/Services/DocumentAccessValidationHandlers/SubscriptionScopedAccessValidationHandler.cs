/*
 * Adds subscription checks on top of the signed-in-user rule. The subscription owner passes at
 * once. Next, a member whose roles grant ManageDocument passes. Only otherwise is the subclass's
 * own rule consulted, and it receives the looked-up access record.
 */
using System.Linq;
using System.Threading.Tasks;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Entities;

namespace Melsano.Signer.Site.Services.DocumentAccessValidationHandlers;

public abstract class SubscriptionScopedAccessValidationHandler(SubscriptionAccessRepository subscriptionAccessRepository,RoleAuthorizationService roleAuthorizationService) : UserRequiredAccessValidationHandler
{
    private readonly SubscriptionAccessRepository subscriptionAccessRepository = subscriptionAccessRepository;
    private readonly RoleAuthorizationService roleAuthorizationService = roleAuthorizationService;

    protected sealed override async Task<bool> ValidateForUserAsync(Document document, User? currentUser, string? code)
    {
        // currentUser is non-null here because the base ValidateAsync filters null users. A
        // document with no loaded Subscription compares null to the id, so the check falls
        // through.
        if (document.Subscription?.OwnerId == currentUser.Id) return true;

        var access = await subscriptionAccessRepository.SelectBySubscriptionAndUserIdAsync(document.SubscriptionId, currentUser.Id);
        if (access != null && roleAuthorizationService.GetPermissionsFromRoles(access.Roles).Any(p => p == Permissions.ManageDocument))
        {
            return true;
        }

        // access may be null here when the user is not a member; subclasses must allow for it.
        return await ValidateForSubscriptionMemberAsync(document, currentUser, code, access);
    }

    protected abstract Task<bool> ValidateForSubscriptionMemberAsync(Document document, User? currentUser, string? code, SubscriptionAccess access);
}
