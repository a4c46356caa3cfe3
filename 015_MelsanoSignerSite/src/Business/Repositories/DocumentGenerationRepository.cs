/*
 * Looks up a DocumentGeneration record by id through the EF Core context and throws an API error
 * when it is missing.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Signer.Site.Business.Repositories;

public class DocumentGenerationRepository
{
    private readonly AppDbContext dbContext;
    private readonly ExceptionBuilder exception;

    public DocumentGenerationRepository(AppDbContext dbContext, ExceptionBuilder exception)
    {
        this.dbContext = dbContext;
        this.exception = exception;
    }

    public async Task<DocumentGeneration> SelectByIdAsync(Guid id)
    {
        DocumentGeneration? doc = await dbContext.DocumentGenerations.FirstOrDefaultAsync(dg => dg.Id == id);

        // A missing record is reported as DOCUMENT_GENERATION_ERROR with the id, not returned as
        // null.
        return doc ?? throw exception.Api(ErrorCodes.DOCUMENT_GENERATION_ERROR, new { id });
    }
}
