/*
 * Loads initials images directly by id or through a user's link to one, and creates unlinked ones.
 * Nothing here throws when an image is absent; both lookups return null instead.
 */
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Signer.Site.Business.Repositories;

public class SignatureInitialsImageRepository
{
    private readonly AppDbContext dbContext;

    public SignatureInitialsImageRepository(AppDbContext dbContext)
    {
        this.dbContext = dbContext;
    }

    public async Task<SignatureInitialsImage> SelectByIdAsync(Guid? id)
    {
        // A null id short-circuits to null without a database query.
        if (id == null)
            return null;

        var entity = await dbContext.SignatureInitialsImages.FirstOrDefaultAsync(si => si.Id == id);

        return entity;
    }

    public async Task<SignatureInitialsImage> SelectByUserIdAsync(Guid userId)
    {
        // Projecting through the user gives null both when the user does not exist and when the
        // user has no initials image.
        var entity = await dbContext.Users.Where(u => u.Id == userId)
            .Select(u => u.SignatureInitialsImage)
            .FirstOrDefaultAsync();

        return entity;
    }

    /// <summary>
    /// Only an id is set, and no user is linked here, so the caller must link the image and save
    /// the context.
    /// </summary>
    public SignatureInitialsImage Create()
    {
        var signatureInitialsImage = new SignatureInitialsImage
        {
            Id = Guid.NewGuid(),
        };
        dbContext.SignatureInitialsImages.Add(signatureInitialsImage);
        return signatureInitialsImage;
    }
}
