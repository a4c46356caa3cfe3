/*
 * Keeps a database list of blocked recipient strings. It supports an exact-match lookup, an add
 * that does nothing if the entry already exists and records the time and IP, a searchable
 * paginated listing ordered by Id, and a delete that records an entity event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore;
using Melsano.Signer.Api;
using Melsano.Signer.Api.BlockedRecipients;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;

namespace Melsano.Signer.Site.Business
{
    public class BlockedRecipientService
    {
        private readonly AppDbContext dbContext;
        private readonly ModelConverter mc;
        private readonly BusinessService businessService;

        public BlockedRecipientService(AppDbContext dbContext, ModelConverter mc, BusinessService businessService)
        {
            this.dbContext = dbContext;
            this.mc = mc;
            this.businessService = businessService;
        }
        public async Task<bool> CheckBlockedAsync(string recipient)
        {
            var exists = await dbContext.BlockedRecipients.AnyAsync(r => r.Recipient == recipient);

            return exists;
        }
        /// <summary>
        /// Returns without writing if the recipient is already listed, so repeated calls leave one
        /// row. CreationDate is the server's local time with its offset.
        /// </summary>
        public async Task CreateAsync(string recipient, string ip)
        {
            var exists = await CheckBlockedAsync(recipient);
            if (exists)
                return;

            await dbContext.BlockedRecipients.AddAsync(new BlockedRecipient
            {
                CreationDate = DateTimeOffset.Now,
                Recipient = recipient,
                Ip = ip
            });
            await dbContext.SaveChangesAsync();
        }
        public async Task<PaginatedSearchResponse<BlockedRecipientModel>> ListPaginatedAsync(PaginatedSearchParams searchParams)
        {
            var query = dbContext.BlockedRecipients.WithSearchTerm(searchParams.Q);

            if (searchParams.Order == PaginationOrders.Descending)
                query = query.OrderByDescending(r => r.Id);
            else
                query = query.OrderBy(r => r.Id);

            // The count is taken on the filtered query before Skip/Take, so it is the total number
            // of matches for paging. With Offset 20 and Limit 10, rows 21–30 are returned together
            // with the full count.
            int count = await query.CountAsync();

            var dbItems = await query.Skip(searchParams.Offset).Take(searchParams.Limit).ToListAsync();

            var items = dbItems.Select<BlockedRecipient, BlockedRecipientModel>(i => mc.ToModel(i));

            return new PaginatedSearchResponse<BlockedRecipientModel>(items, count);
        }
        /// <summary>
        /// An unknown id returns silently. Otherwise the row removal and a BlockedRecipientDeleted
        /// event, carrying the int id converted by IntToGuid and the recipient text, are both
        /// queued before the single SaveChangesAsync.
        /// </summary>
        public async Task DeleteAsync(int id)
        {
            var dbItem = dbContext.BlockedRecipients.FirstOrDefault(r => r.Id == id);
            if (dbItem == null)
                return;

            dbContext.Remove(dbItem);

            businessService.AddEntityEvent(EventTypes.BlockedRecipientDeleted, EntityTypes.BlockedRecipient, businessService.IntToGuid(id), SubscriptionSpecifier.Root, dbItem.Recipient);
            await dbContext.SaveChangesAsync();
        }
    }
}
