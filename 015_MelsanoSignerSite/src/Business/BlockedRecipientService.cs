/*
 * Keeps a table of blocked recipient strings: membership is checked by exact match, entries are
 * added only when absent, listed page by page with a search term and id ordering, and removed by
 * id together with a removal event.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.BlockedRecipients;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Api;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Signer.Site.Business
{
    public class BlockedRecipientService
    {
        private readonly AppDbContext dbContext;
        private readonly ModelConverter mc;
        private readonly BusinessService businessService;

        public BlockedRecipientService(
            AppDbContext dbContext,
            ModelConverter mc,
            BusinessService businessService)
        {
            this.dbContext = dbContext;
            this.mc = mc;
            this.businessService = businessService;
        }

        /// <summary>
        /// The comparison is plain equality on the stored string, so values differing only in case
        /// or spacing count as different recipients.
        /// </summary>
        public async Task<bool> CheckBlockedAsync(string recipient)
        {
            return await dbContext.BlockedRecipients.AnyAsync(r => r.Recipient == recipient);
        }

        public async Task CreateAsync(string recipient, string? ip)
        {
            // A recipient already blocked returns without change, so repeated calls add no second
            // row.
            var value = await CheckBlockedAsync(recipient);
            if (value) return;

            var blockedRecipient = new BlockedRecipient { CreationDate = DateTimeOffset.Now, Recipient = recipient, Ip = ip };
            await dbContext.BlockedRecipients.AddAsync(blockedRecipient);
            await dbContext.SaveChangesAsync();
        }

        public async Task<PaginatedSearchResponse<BlockedRecipientModel>> ListPaginatedAsync(PaginatedSearchParams searchParams)
        {
            var query = dbContext.BlockedRecipients.WithSearchTerm(searchParams.Q);
            if (searchParams.Order == PaginationOrders.Descending) query = query.OrderByDescending(r => r.Id);
            else query = query.OrderBy(r => r.Id);

            // The count is taken before Skip/Take, so it covers every match. For example, with 45
            // matches, Offset 40 and Limit 20, five items come back with a count of 45.
            int count = await query.CountAsync();
            var ls = await query.Skip(searchParams.Offset).Take(searchParams.Limit).ToListAsync();
            var result = ls.Select(i => mc.ToModel(i));
            return new PaginatedSearchResponse<BlockedRecipientModel>(result, count);
        }

        public async Task DeleteAsync(int id)
        {
            var blockedRecipient = dbContext.BlockedRecipients.FirstOrDefault(r => r.Id == id);
            // An unknown id returns quietly, with no event recorded.
            if (blockedRecipient is null) return;
            dbContext.Remove(blockedRecipient);
            // The recipient text is passed with the event because the row itself is removed by the
            // save that follows.
            businessService.AddEntityEvent(EventTypes.BlockedRecipientRemoved, EntityTypes.BlockedRecipient, businessService.IntToGuid(id), Spa.Engine.SubscriptionSpecifier.Root, blockedRecipient.Recipient);
            await dbContext.SaveChangesAsync();
        }
    }
}
