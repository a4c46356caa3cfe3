/*
 * Loads the links between a document and its notifications for one user, and builds new link
 * entities. The query eagerly includes each link's notification and that notification's evidences.
 * It can optionally be narrowed to a single recipient address. New links get a COMB-generated id
 * and are returned unattached, so the caller must add them to the context and save.
 */
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;
using RT.Comb;

namespace Melsano.Signer.Site.Business.Repositories
{
public class NotificationDocumentRepository
{
private readonly AppDbContext dbContext;
private readonly ICombProvider combProvider;

public NotificationDocumentRepository(AppDbContext dbContext, ICombProvider combProvider)
{
this.dbContext = dbContext;
this.combProvider = combProvider;
}

public async Task<List<NotificationDocument>> SelectByDocumentIdAndUserIdAsync(Guid documentId, Guid userId, string? emailAddress = null)
{
IQueryable<NotificationDocument> query = dbContext.NotificationDocuments
.Include(d => d.Notification)
.ThenInclude(n => n.Evidences)
.Where(d => d.DocumentId == documentId && d.Notification.UserId == userId);

// A null or empty address skips this filter, so every link for the document and user is returned
// whatever the recipient.
if (!string.IsNullOrEmpty(emailAddress))
{
query = query.Where(n => n.Notification.Recipient == emailAddress);
}

return await query.ToListAsync();
}

public NotificationDocument Create(Notification notification, Document document)
{
return Create(notification.Id, document.Id);
}

public NotificationDocument Create(Guid notificationId, Guid documentId)
{
// Only the Id comes from the provider; nothing here tracks or persists the entity.
return new NotificationDocument
{
Id = combProvider.Create(),
NotificationId = notificationId,
DocumentId = documentId
};
}
}
}
