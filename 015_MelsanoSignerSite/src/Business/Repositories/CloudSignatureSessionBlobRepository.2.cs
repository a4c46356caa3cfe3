/*
 * Persists cloud signature session blobs and removes expired ones. AddAsync saves at once,
 * GetExpiredBatchAsync returns the oldest expired rows up to a batch size, and the delete methods
 * remove rows by id.
 */
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Signer.Site.Business.Repositories;

public class CloudSignatureSessionBlobRepository
{
    private readonly AppDbContext dbContext;

    public CloudSignatureSessionBlobRepository(AppDbContext dbContext) =>
        this.dbContext = dbContext;

    public virtual async Task AddAsync(CloudSignatureSessionBlob blob)
    {
        dbContext.CloudSignatureSessionBlobs.Add(blob);
        await dbContext.SaveChangesAsync();
    }

    /// <summary>
    /// Untracked read of rows expiring strictly before the cutoff, oldest first.
    /// </summary>
    public virtual async Task<List<CloudSignatureSessionBlob>> GetExpiredBatchAsync(DateTime cutoffUtc, int batchSize) =>
        await dbContext.CloudSignatureSessionBlobs
            .AsNoTracking()
            .Where(b => b.ExpiresAtUtc < cutoffUtc)
            .OrderBy(b => b.ExpiresAtUtc)
            .Take(batchSize)
            .ToListAsync();

    /// <summary>
    /// ExecuteDeleteAsync deletes in the database without SaveChangesAsync and does not update
    /// tracked instances; an unknown id deletes nothing.
    /// </summary>
    public virtual Task RemoveByIdAsync(Guid id) =>
        dbContext.CloudSignatureSessionBlobs
            .Where(b => b.Id == id)
            .ExecuteDeleteAsync();

    public virtual Task DeleteByIdsAsync(List<Guid> ids) =>
        dbContext.CloudSignatureSessionBlobs
            .Where(b => ids.Contains(b.Id))
            .ExecuteDeleteAsync();
}
