using Melsano.Signer.Api.Notifications.Providers;
using Melsano.Signer.Site.Classes.Notifications;
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Melsano.Spa.Engine;
using RT.Comb;
namespace Melsano.Signer.Site.Business.Repositories
{
    public class NotificationAttemptRepository
    {
        public NotificationAttemptRepository(AppDbContext dbContext, ICombProvider combProvider)
        {
            this.dbContext = dbContext;
            this.combProvider = combProvider;
        }

        public void Stage(Guid notificationId, IEnumerable<ProviderAttemptData> providerAttempts)
        {
            // This only adds the rows to the context. Nothing is written until the caller saves,
            // and an empty sequence adds nothing.
            dbContext.NotificationAttempts.AddRange(providerAttempts.Select(a => new NotificationAttempt
            {
                Id = this.combProvider.Create(),
                NotificationId = notificationId,
                AttemptDate = a.AttemptDate,
                IsSuccess = a.IsSuccess,
                Channel = a.Channel,
                ProviderName = a.ProviderName,
                MessageId = a.MessageId,
                ErrorMessage = a.ErrorMessage,
                FailureKind = a.FailureKind
            }));
        }

        /// <summary>
        /// Per-(channel, provider) success rate, in percent (0–100), over attempts
        /// with <c>AttemptDateUtc &gt;= since</c>. Providers with no attempts in the
        /// window are absent.
        /// </summary>
        public async Task<Dictionary<NotificationProviderKey, decimal>> GetSuccessRateByProviderAsync(
            DateTimeOffset since, CancellationToken ct = default)
        {
            // The offset is converted to UTC before comparing with the UTC column. For example,
            // 10:00 at +02:00 filters from 08:00 UTC.
            var rows = await dbContext.NotificationAttempts
                .Where(a => a.AttemptDateUtc >= since.UtcDateTime && a.ProviderName != null && a.ChannelCode != null)
                .GroupBy(a => new { a.ChannelCode, a.ProviderName })
                .Select(g => new
                {
                    g.Key.ChannelCode,
                    g.Key.ProviderName,
                    Score = g.Average(a => a.IsSuccess ? 1.0 : 0.0) * 100.0
                })
                .ToListAsync(ct);

            // Each group gives one (channel, provider) pair. The null filters above back the !
            // operators.
            return rows.ToDictionary(
                x => new NotificationProviderKey(EnumEncoding.GetValue<NotificationChannel>(x.ChannelCode!), x.ProviderName!),
                x => (decimal)x.Score);
        }

        /// <summary>
        /// Most recent <c>AttemptDateUtc</c> carrying an authentication-failure
        /// classification (<see cref="NotificationFailureKind.Authentication"/>),
        /// per (channel, provider), over attempts with <c>AttemptDateUtc &gt;= since</c>.
        /// Providers with no failure of that kind in the window are absent.
        /// </summary>
        public async Task<Dictionary<NotificationProviderKey, DateTimeOffset>> GetLastAuthenticationFailureByProviderAsync(
            DateTimeOffset since, CancellationToken ct = default)
        {
            // The code is resolved before the query, so the filter compares stored codes against a
            // plain value.
            var authenticationCode = EnumEncoding.GetCode(NotificationFailureKind.Authentication);
            var rows = await dbContext.NotificationAttempts
                .Where(a => a.AttemptDateUtc >= since.UtcDateTime && a.ProviderName != null && a.FailureKindCode == authenticationCode)
                .GroupBy(a => new { a.ChannelCode, a.ProviderName })
                .Select(g => new
                {
                    g.Key.ChannelCode,
                    g.Key.ProviderName,
                    LastAttemptDateUtc = g.Max(a => a.AttemptDateUtc)
                })
                .ToListAsync(ct);

            return rows.ToDictionary(
                x => new NotificationProviderKey(EnumEncoding.GetValue<NotificationChannel>(x.ChannelCode!), x.ProviderName!),
                x => new DateTimeOffset(x.LastAttemptDateUtc, TimeSpan.Zero));
        }

        /// <summary>
        /// One page of failures for a single channel, filtered by
        /// <paramref name="beforeDate"/>/<paramref name="beforeId"/> (the
        /// composite keyset seek key; <c>null</c> for
        /// the first page). Ordering is descending by attempt time then by
        /// <c>Id</c> to disambiguate same-instant attempts.
        /// </summary>
        public Task<List<NotificationAttempt>> GetFailuresPageAsync(
            NotificationChannel channel,
            DateTimeOffset? beforeDate,
            Guid? beforeId,
            int take,
            CancellationToken ct = default)
        {
            var channelCode = EnumEncoding.GetCode(channel);
            var query = dbContext.NotificationAttempts
                .AsNoTracking()
                .Where(a => a.ChannelCode == channelCode && !a.IsSuccess);

            // The seek applies only when both parts of the key are given. With either one missing,
            // the first page is returned.
            if (beforeDate.HasValue && beforeId.HasValue)
            {
                // Mirror the ORDER BY on the raw Utc storage column.
                var beforeUtc = beforeDate.Value.UtcDateTime;
                var id = beforeId.Value;
                // The seek mirrors the descending sort. Rows strictly earlier pass, and rows at
                // the same instant pass only if their Id sorts lower, so the previous page's last
                // row is not repeated.
                query = query.Where(a => a.AttemptDateUtc < beforeUtc
                    || (a.AttemptDateUtc == beforeUtc && a.Id.CompareTo(id) < 0));
            }

            // A take of zero returns an empty list.
            return query
                .OrderByDescending(a => a.AttemptDateUtc).ThenByDescending(a => a.Id)
                .Take(take)
                .ToListAsync(ct);
        }

        /// <summary>
        /// Per-(channel, provider) attempt statistics within the window: <c>Total</c>
        /// (<c>COUNT(*)</c>), <c>Successes</c> (count of successful attempts)
        /// and <c>AuthenticationFailures</c> (count of attempts classified
        /// <see cref="NotificationFailureKind.Authentication"/>), over attempts with
        /// <c>AttemptDateUtc &gt;= since</c>. Providers with no attempts in the window
        /// are absent. One row per (channel, provider); the caller derives any success
        /// rate itself.
        /// </summary>
        public async Task<List<NotificationProviderAttemptStats>> GetStatsByProviderAsync(
            DateTimeOffset since, CancellationToken ct = default)
        {
            var authenticationCode = EnumEncoding.GetCode(NotificationFailureKind.Authentication);
            var rows = await dbContext.NotificationAttempts
                .Where(a => a.AttemptDateUtc >= since.UtcDateTime && a.ChannelCode != null)
                .GroupBy(a => new { a.ChannelCode, a.ProviderName })
                .Select(g => new
                {
                    g.Key.ChannelCode,
                    g.Key.ProviderName,
                    Total = g.Count(),
                    Successes = g.Count(a => a.IsSuccess),
                    AuthenticationFailures = g.Count(a => !a.IsSuccess && a.FailureKindCode == authenticationCode)
                })
                .ToListAsync(ct);

            return rows.Select(x => new NotificationProviderAttemptStats(
                    EnumEncoding.GetValue<NotificationChannel>(x.ChannelCode!),
                    x.ProviderName!,
                    x.Total,
                    x.Successes,
                    x.AuthenticationFailures))
                .ToList();
        }

        private readonly AppDbContext dbContext;
        private readonly ICombProvider combProvider;
    }
}
