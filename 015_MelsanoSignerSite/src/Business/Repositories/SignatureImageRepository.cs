/*
 * Loads signature images by id and creates new ones tied to a user. A missing image raises an API
 * error carrying the id unless the caller asks for null instead.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Signer.Site.Business.Repositories;

public class SignatureImageRepository
{
    private readonly AppDbContext dbContext;
    private readonly ExceptionBuilder exception;

    public SignatureImageRepository(AppDbContext dbContext, ExceptionBuilder exception)
    {
        this.dbContext = dbContext;
        this.exception = exception;
    }

    /// <summary>
    /// Pass false for throwIfNotFound to get null instead of the SIGNATURE_IMAGE_NOT_FOUND error.
    /// </summary>
    public async Task<SignatureImage> SelectByIdAsync(Guid id, bool throwIfNotFound = true)
    {
        var entity = await dbContext.SignatureImages.FirstOrDefaultAsync(si => si.Id == id);

        if (throwIfNotFound && entity == null)
        {
            throw exception.Api(ErrorCodes.SIGNATURE_IMAGE_NOT_FOUND, new { SignatureImageId = id });
        }

        return entity;
    }

    /// <summary>
    /// The new image is only added to the context; the caller must save it for it to persist.
    /// </summary>
    public SignatureImage Create(Guid userId)
    {
        var signatureImage = new SignatureImage
        {
            Id = Guid.NewGuid(),
            UserId = userId
        };
        dbContext.SignatureImages.Add(signatureImage);
        return signatureImage;
    }
}
