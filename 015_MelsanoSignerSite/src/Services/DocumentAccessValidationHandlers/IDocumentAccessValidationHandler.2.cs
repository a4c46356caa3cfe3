/*
 * Contract for checks that decide whether a user may access a document, optionally against a
 * supplied access code.
 */
using System.Threading.Tasks;
using Melsano.Signer.Site.Entities;

namespace Melsano.Signer.Site.Services.DocumentAccessValidationHandlers;

public interface IDocumentAccessValidationHandler
{
    bool RequiresAccessCode { get; }
    Task<bool> ValidateAsync(Document document, User currentUser, string code);
}
