/*
 * Manages the per-channel list of notification providers, where each entry has a channel code, a
 * provider name, an Order and an enabled flag. The readers return entries sorted by channel code
 * and then by Order. HasOtherEnabledAsync lets a caller check whether another enabled entry with a
 * configured name remains on a channel. AddRangeAsync and RemoveStaleAsync save the context
 * themselves, so other pending changes tracked by the same AppDbContext are saved with them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Melsano.Signer.Api.Notifications.Providers;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Signer.Site.Business.Repositories
{
    public class NotificationProviderEntryRepository
    {
        private AppDbContext _dbContext;

        public NotificationProviderEntryRepository(AppDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public Task<List<NotificationProviderEntry>> GetAllAsync(CancellationToken ct = default)
            => _dbContext.NotificationProviderEntries
                .OrderBy(e => e.ChannelCode)
                .ThenBy(e => e.Order)
                .ToListAsync(ct);

        /// <summary>
        /// The channel is turned into its stored code first, so the query compares codes.
        /// </summary>
        public Task<List<NotificationProviderEntry>> GetByChannelAsync(NotificationChannel channel, CancellationToken ct = default)
        {
            string channelCode = EnumEncoding.GetCode(channel);
            return _dbContext.NotificationProviderEntries
                .Where(e => e.ChannelCode == channelCode)
                .OrderBy(e => e.Order)
                .ToListAsync(ct);
        }

        public Task<NotificationProviderEntry> GetByIdAsync(Guid id, CancellationToken ct = default)
            => _dbContext.NotificationProviderEntries.FirstOrDefaultAsync(e => e.Id == id, ct);

        /// <summary>
        /// True when the channel has at least one enabled entry, other than excludeId, whose
        /// ProviderName is in configuredNames. An empty configuredNames always gives false.
        /// </summary>
        public Task<bool> HasOtherEnabledAsync(
            NotificationChannel channel,
            Guid excludeId,
            ICollection<string> configuredNames,
            CancellationToken ct = default)
        {
            string channelCode = EnumEncoding.GetCode(channel);
            return _dbContext.NotificationProviderEntries
                .AnyAsync(e => e.ChannelCode == channelCode
                    && e.Id != excludeId
                    && e.IsEnabled
                    && configuredNames.Contains(e.ProviderName), ct);
        }

        /// <summary>
        /// Saves right away, so duplicate or invalid entries fail here.
        /// </summary>
        public async Task AddRangeAsync(IEnumerable<NotificationProviderEntry> entries, CancellationToken ct = default)
        {
            _dbContext.NotificationProviderEntries.AddRange(entries);
            await _dbContext.SaveChangesAsync(ct);
        }

        /// <summary>
        /// Deletes every entry on the channel whose ProviderName is not in activeNames. An empty
        /// activeNames removes all entries for that channel.
        /// </summary>
        public async Task RemoveStaleAsync(NotificationChannel channel, ICollection<string> activeNames, CancellationToken ct = default)
        {
            string channelCode = EnumEncoding.GetCode(channel);
            var stale = await _dbContext.NotificationProviderEntries
                .Where(e => e.ChannelCode == channelCode && !activeNames.Contains(e.ProviderName))
                .ToListAsync(ct);

            // When nothing is stale, no save is issued.
            if (stale.Count > 0)
            {
                _dbContext.NotificationProviderEntries.RemoveRange(stale);
                await _dbContext.SaveChangesAsync(ct);
            }
        }
    }
}
