/*
 * Every ten minutes, reads system-wide and per-user transaction limits from the database and
 * publishes them into AppCache.
 */
namespace Melsano.TelreTo.Site.Classes.Tasks
{
    using System;
    using System.Collections.Concurrent;
    using System.Threading;
    using System.Threading.Tasks;
    using Melsano.TelreTo.Site.Classes.Cache;

    public class RefreshTransactionLimitsTask : RecurringTask
    {
        protected override TimeSpan Schedule => TimeSpan.FromMinutes(10);
        protected override string Name => "RefreshTransactionLimits";

        protected override async Task RunAsync(CancellationToken ct)
        {
            using (var dbContext = new ApplicationDbContext())
            {
                var systemLimits = await dbContext.GetTransactionLimitsForSystemAsync();
                ct.ThrowIfCancellationRequested(); // throw before updating Cache
                var userLimits = await dbContext.GetTransactionLimitsForUsersAsync();
                ct.ThrowIfCancellationRequested(); // throw before updating Cache
                // Writes happen only after both reads succeed, so a cancellation leaves the old
                // limits in place. Each result is copied into a fresh ConcurrentDictionary before
                // Update, and system limits are written before user limits.
                AppCache.SystemLimits.Update(new ConcurrentDictionary<string, TransactionLimitSetting>(systemLimits));
                AppCache.UserLimits.Update(new ConcurrentDictionary<string, TransactionLimitSetting>(userLimits));
            }
        }
    }
}
