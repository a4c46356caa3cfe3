/*
 * Records the outcome of each notification delivery attempt and reports how often each channel and
 * provider pair has succeeded. Stage only adds the new rows to the shared AppDbContext, so they
 * reach the database when the caller later saves that context. GetSuccessRateByProviderAsync reads
 * the saved attempts back and groups them by channel code and provider name to compute a success
 * percentage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Melsano.Signer.Api.Notifications.Providers;
using Melsano.Signer.Site.Classes.Notifications;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine;
using Microsoft.EntityFrameworkCore;
using RT.Comb;

namespace Melsano.Signer.Site.Business.Repositories
{
    public class NotificationAttemptRepository
    {
        private AppDbContext _dbContext;
        private ICombProvider _combProvider;

        public NotificationAttemptRepository(AppDbContext dbContext, ICombProvider combProvider)
        {
            _dbContext = dbContext;
            _combProvider = combProvider;
        }

        /// <summary>
        /// Adds one NotificationAttempt per input item to the context without saving. Each row gets
        /// a new Id from the COMB provider and is linked to notificationId.
        /// </summary>
        public void Stage(Guid notificationId, IEnumerable<ProviderAttemptData> providerAttempts)
        {
            _dbContext.NotificationAttempts.AddRange(providerAttempts.Select(a => new NotificationAttempt
            {
                Id = _combProvider.Create(),
                NotificationId = notificationId,
                AttemptDate = a.AttemptDate,
                IsSuccess = a.IsSuccess,
                Channel = a.Channel,
                ProviderName = a.ProviderName,
                MessageId = a.MessageId,
                ErrorMessage = a.ErrorMessage
            }));
        }

        public async Task<Dictionary<NotificationProviderKey, decimal>> GetSuccessRateByProviderAsync(
            DateTimeOffset since,
            CancellationToken ct = default)
        {
            // Attempts without a provider name or channel code are left out. Each group's Score is
            // the share of successful attempts as a percentage: 3 successes out of 4 attempts
            // average to 0.75, giving 75.0.
            var raw = await _dbContext.NotificationAttempts
                .Where(a => a.AttemptDateUtc >= since.UtcDateTime && a.ProviderName != null && a.ChannelCode != null)
                .GroupBy(a => new { a.ChannelCode, a.ProviderName })
                .Select(g => new
                {
                    g.Key.ChannelCode,
                    g.Key.ProviderName,
                    Score = g.Average(a => a.IsSuccess ? 1.0 : 0.0) * 100.0
                })
                .ToListAsync(ct);

            // The stored channel code is converted back to a NotificationChannel to form the key.
            // The double score is cast to decimal.
            return raw.ToDictionary(
                x => new NotificationProviderKey(EnumEncoding.GetValue<NotificationChannel>(x.ChannelCode), x.ProviderName),
                x => (decimal)x.Score);
        }
    }
}
