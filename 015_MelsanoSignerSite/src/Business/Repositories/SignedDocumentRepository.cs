/*
 * Loads a signed document by id and throws an API error carrying the id when none exists, so
 * callers never receive null.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Signer.Site.Business.Repositories;

public class SignedDocumentRepository
{
    private readonly AppDbContext dbContext;
    private readonly ExceptionBuilder exception;

    public SignedDocumentRepository(AppDbContext dbContext, ExceptionBuilder exception)
    {
        this.dbContext = dbContext;
        this.exception = exception;
    }

    public async Task<SignedDocument> SelectByIdAsync(Guid id)
    {
        var signedDocument = await dbContext.SignedDocuments.FirstOrDefaultAsync(d => d.Id == id);
        return signedDocument ??
               throw exception.Api(ErrorCodes.SIGNED_DOCUMENT_NOT_FOUND, new { SignedDocumentId = id });
    }
}
