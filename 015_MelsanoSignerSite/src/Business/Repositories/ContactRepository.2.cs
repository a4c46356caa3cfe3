/*
 * Creates owner-to-user contact links in bulk and looks up existing links. CreateContactsAsync
 * first asks SelectUsersIdsByOwnerAndUsersAsync which of the requested users are already linked to
 * the owner. It then adds a row for each remaining user, skipping the owner's own id, and saves
 * them all with one SaveChangesAsync call.
 */
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Signer.Site.Business.Repositories;

public class ContactRepository
{
    private readonly AppDbContext dbContext;

    public ContactRepository(AppDbContext dbContext)
    {
        this.dbContext = dbContext;
    }

    public async Task<List<Contact>> CreateContactsAsync(Guid ownerId, List<Guid> usersIds)
    {
        var contacts = new List<Contact>();
        // One query fetches all already-linked ids, so the loop checks membership in memory
        // instead of querying once per user.
        var existentIdsInDb = await SelectUsersIdsByOwnerAndUsersAsync(ownerId, usersIds);
        foreach (var userId in usersIds)
        {
            if (ownerId == userId)
                continue;
            if (existentIdsInDb.Contains(userId))
                continue;
            
            var contact = new Contact()
            {
                Id = Guid.NewGuid(),
                OwnerId = ownerId,
                UserId = userId
            };
            contacts.Add(contact);
            dbContext.Contacts.Add(contact);
        }
        // Runs even when nothing was added; the returned list holds only the newly created
        // contacts, never the ones that already existed.
        await dbContext.SaveChangesAsync();
        return contacts;
    }

    public async Task<List<Guid>> SelectUsersIdsByOwnerAndUsersAsync(Guid ownerId, List<Guid> usersIds)
    {
        // EF Core turns the Contains call on the list into a membership filter inside the SQL
        // query.
        var existent = await dbContext.Contacts
             .Where(c=> c.OwnerId == ownerId && usersIds.Contains(c.UserId))
             .Select(c => c.UserId)
             .ToListAsync();
        return existent;
    }

    public async Task<Contact?> SelectByOwnerAndUserIdAsync(Guid ownerId, Guid userId)
    {
        // Returns null when the owner has no contact row for that user.
        var result = await dbContext.Contacts.Where(c => c.OwnerId == ownerId && c.UserId == userId).FirstOrDefaultAsync();
        return result;
    }

}
