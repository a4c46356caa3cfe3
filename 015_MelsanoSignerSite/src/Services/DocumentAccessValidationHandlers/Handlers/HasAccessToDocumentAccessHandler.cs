/*
 * Grants access to users linked to the document, or to subscription members holding any role who
 * also created the document. Subscription owners and document managers are admitted earlier by the
 * base class.
 */
using System.Linq;
using System.Threading.Tasks;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Entities;

namespace Melsano.Signer.Site.Services.DocumentAccessValidationHandlers.Handlers;

public class HasAccessToDocumentAccessHandler : SubscriptionScopedAccessValidationHandler
{
    private readonly DocumentUserRepository documentUserRepository;

    public HasAccessToDocumentAccessHandler(DocumentUserRepository documentUserRepository, SubscriptionAccessRepository subscriptionAccessRepository, RoleAuthorizationService roleAuthorizationService) : base(subscriptionAccessRepository, roleAuthorizationService)
    {
        this.documentUserRepository = documentUserRepository;
    }

    public override bool RequiresAccessCode => false;

    protected override async Task<bool> ValidateForSubscriptionMemberAsync(Document document, User currentUser, string? code, SubscriptionAccess access)
    {
        // The document-user link is checked first, so a listed user passes even without any
        // subscription access record.
        if (await documentUserRepository.HasUserAsync(document.SubscriptionId, document.Id, currentUser.Id)) return true;

        // access is null when the user has no record in the subscription, which denies here.
        return access != null && access.Roles.Any() && document.CreatedById == currentUser.Id;
    }
}
