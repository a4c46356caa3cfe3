/*
 * Manages an owner's contacts, where each contact links an owner id to another user id.
 * CreateContactsAsync first asks SelectUsersIdsByOwnerAndUsersAsync which requested users are
 * already contacts. It then adds the rest and saves them in one call. SelectByOwnerAndUserIdAsync
 * looks up a single link.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Business.Repositories;

public class ContactRepository
{
    readonly AppDbContext dbContext;

    public ContactRepository(AppDbContext dbContext)
    {
        this.dbContext = dbContext;
    }

    public async Task<List<Contact>> CreateContactsAsync(Guid ownerId, List<Guid> usersIds)
    {
        var created = new List<Contact>();

        var alreadySaved = await this.SelectUsersIdsByOwnerAndUsersAsync(ownerId, usersIds);

        foreach (var userId in usersIds)
        {
            // The owner is never added as their own contact, and users already saved are skipped.
            // For example, owner A with [A, B, C], where B already exists, creates only C.
            var ignoreOwner = ownerId == userId;
            var alreadyContainsContact = alreadySaved.Contains(userId);

            if (ignoreOwner || alreadyContainsContact)
            {
                continue;
            }

            var contact = new Contact() { Id = Guid.NewGuid(), OwnerId = ownerId, UserId = userId };

            created.Add(contact);
            dbContext.Contacts.Add(contact);
        }
        // Saves all new contacts together. When nothing is new, the returned list is empty.
        await dbContext.SaveChangesAsync();
        return created;
    }

    public async Task<List<Guid>> SelectUsersIdsByOwnerAndUsersAsync(Guid ownerId, List<Guid> usersIds)
    {
        // Only the user ids of this owner's existing contacts come back, limited to the ones in
        // usersIds.
        return await dbContext.Contacts.Where(c => c.OwnerId == ownerId && usersIds.Contains(c.UserId))
                                               .Select(c => c.UserId).ToListAsync();
    }

    public async Task<Contact?>SelectByOwnerAndUserIdAsync(Guid ownerId, Guid userId)
    {
        // Returns null when the owner has no contact for that user.
        return await dbContext.Contacts.Where(c => c.OwnerId == ownerId && c.UserId == userId)
                                               .FirstOrDefaultAsync();
    }
    }
