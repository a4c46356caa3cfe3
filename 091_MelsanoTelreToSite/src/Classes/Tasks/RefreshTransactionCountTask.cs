/*
 * Every hour, reads monthly per-user transaction counts and the list of blocked users from the
 * database, then publishes both into AppCache.
 */
namespace Melsano.TelreTo.Site.Classes.Tasks
{
    using System;
    using System.Collections.Concurrent;
    using System.Threading;
    using System.Threading.Tasks;
    using Melsano.TelreTo.Site.Classes.Cache;

    public class RefreshTransactionCountTask : RecurringTask
    {
        protected override string Name => "RefreshTransactionCount";
        protected override TimeSpan Schedule => TimeSpan.FromHours(1);
        protected override async Task RunAsync(CancellationToken ct)
        {
            using (var dbContext = new ApplicationDbContext())
            {
                var userCount = await dbContext.GetTransactionCountMonthlyForUsersAsync();
                ct.ThrowIfCancellationRequested(); // throw before updating Cache
                var blockedUsers = await dbContext.GetBlockedUsersAsync();
                ct.ThrowIfCancellationRequested(); // throw before updating Cache
                // Both database reads finish before either cache write, so a cancellation leaves
                // the cache untouched. The count map is copied into a new ConcurrentDictionary,
                // and BlockedUsers is replaced with a new set rather than changed in place.
                AppCache.UserCount.Update(new ConcurrentDictionary<string, TransactionLimitCount>(userCount));
                AppCache.BlockedUsers = new System.Collections.Generic.HashSet<string>(blockedUsers);
            }
        }
    }
}
