/*
 * Admits any signed-in user and needs no access code; the base class already refuses when no user
 * is present.
 */
using System.Threading.Tasks;
using Melsano.Signer.Site.Entities;

namespace Melsano.Signer.Site.Services.DocumentAccessValidationHandlers.Handlers;

public class LoginAccessHandler : UserRequiredAccessValidationHandler
{
    public override bool RequiresAccessCode => false;

    protected override Task<bool> ValidateForUserAsync(Document document, User currentUser, string? code)
    {
        return Task.FromResult(true);
    }
}
