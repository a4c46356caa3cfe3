/*
 * Stores and looks up identifiers and records the outcome and time of status queries. Lookup and
 * creation both pass the input through RemoveNonDigits, so stored and searched values go through
 * the same normalization. CreateAsync only tracks the new row; it is written by the next
 * SaveChangesAsync on the context, such as the one UpdateStatusAsync makes.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Signer.Site.Business.Repositories;

public class DatavalidIdentifierRepository
{
    private readonly AppDbContext dbContext;

    public DatavalidIdentifierRepository(AppDbContext dbContext)
    {
        this.dbContext = dbContext;
    }

    public async Task<DatavalidIdentifier> SelectByIdentifierAsync(string identifier)
    {
        var normalizedIdentifier = identifier.RemoveNonDigits();
        var datavalidIdentifier = await dbContext.DatavalidIdentifiers.Where(id => id.Identifier == normalizedIdentifier).FirstOrDefaultAsync();
        // Returns null when no row matches.
        return datavalidIdentifier;
    }

    public async Task<DatavalidIdentifier> CreateAsync(string identifier)
    {
        var normalizedIdentifier = identifier.RemoveNonDigits();
        var datavalidIdentifier = new DatavalidIdentifier
        {
            Id = Guid.NewGuid(),
            Identifier = normalizedIdentifier
        };

        // No save happens here; the row stays pending until SaveChangesAsync runs.
        await dbContext.DatavalidIdentifiers.AddAsync(datavalidIdentifier);
        return datavalidIdentifier;
    }

    public async Task UpdateStatusAsync(DatavalidIdentifier datavalidIdentifier, DatavalidIdentifierStatus status)
    {
        datavalidIdentifier.Status = status;
        // DateTimeOffset.Now is the server's local time together with its UTC offset.
        datavalidIdentifier.LastQueryDate = DateTimeOffset.Now;
        // Saves every pending change on the context, including a row added earlier by CreateAsync.
        await dbContext.SaveChangesAsync();
    }
}
