/*
 * Reads and builds the rows that link notifications to documents. The query loads each link
 * together with its Notification and that notification's Evidences. Create only builds a
 * NotificationDocument with a new COMB Id, and the caller has to add it to a context to persist
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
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

        /// <summary>
        /// Returns links for documentId whose notification belongs to userId, with the notification
        /// and its evidences loaded.
        /// </summary>
        public async Task<List<NotificationDocument>> SelectByDocumentIdAndUserIdAsync(Guid documentId, Guid userId, string emailAddress = null)
        {
            var query = dbContext.NotificationDocuments
                .Include(d => d.Notification)
                .ThenInclude(n => n.Evidences)
                .Where(d => d.DocumentId == documentId && d.Notification.UserId == userId);

            // A null or empty emailAddress skips this filter. Otherwise the recipient must equal
            // it exactly.
            if (!string.IsNullOrEmpty(emailAddress))
                query = query.Where(n => n.Notification.Recipient == emailAddress);
            
            var response = await query.ToListAsync();
            return response;
        }

        /// <summary>
        /// Uses the Id of each argument, so a null notification or document throws.
        /// </summary>
        public NotificationDocument Create(Notification notification, Document document)
        {
            return Create(notification.Id, document.Id);
        }
        
        public NotificationDocument Create(Guid notificationId, Guid documentId)
        {
            return new NotificationDocument()
            {
                Id = combProvider.Create(),
                NotificationId = notificationId,
                DocumentId = documentId
            };
        }
    }
}
