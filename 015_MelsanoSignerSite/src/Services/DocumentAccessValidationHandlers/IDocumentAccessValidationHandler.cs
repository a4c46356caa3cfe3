/*
 * Validator that checks a user's access to a document against a code; RequiresAccessCode says
 * whether a code is expected.
 */
using Melsano.Signer.Site.Entities;

namespace Melsano.Signer.Site.Services.DocumentAccessValidationHandlers;

public interface IDocumentAccessValidationHandler
{
    bool RequiresAccessCode { get; }
    Task<bool> ValidateAsync(Document document, User currentUser, string code);
}
