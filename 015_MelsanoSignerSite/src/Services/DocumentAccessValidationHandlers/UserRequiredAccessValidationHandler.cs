/*
 * Base for handlers that need a signed-in user: a null user yields false at once, and otherwise
 * ValidateForUserAsync runs with a non-null user.
 */
using System.Threading.Tasks;
using Melsano.Signer.Site.Entities;

namespace Melsano.Signer.Site.Services.DocumentAccessValidationHandlers;

public abstract class UserRequiredAccessValidationHandler : IDocumentAccessValidationHandler
{
    public abstract bool RequiresAccessCode { get; }

    public Task<bool> ValidateAsync(Document document, User? currentUser, string? code)
    {
        return currentUser != null
            ? ValidateForUserAsync(document, currentUser, code)
            : Task.FromResult(false);
    }

    protected abstract Task<bool> ValidateForUserAsync(Document document, User currentUser, string? code);
}
