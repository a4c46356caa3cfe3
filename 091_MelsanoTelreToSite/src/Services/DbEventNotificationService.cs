/*
 * Extends the in-memory event bus so that events reach every running instance through a shared
 * database table. EmitAsync wakes local waiters through the base class and then inserts an
 * EventNotification row. A background loop started by Initialize polls the table at a configured
 * interval, reads rows newer than the last id it has seen, and raises each name again through the
 * base class. That last seen id is the only state carried between polls, and it lives only in
 * memory, so Initialize must run once before remote events are picked up.
 */
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;

namespace Melsano.TelreTo.Site.Services
{
    public class DbEventNotificationService(
        IHostApplicationLifetime appLifetime,
        ILogger<DbEventNotificationService> logger,
        IOptions<AppGeneralConfig> appConfig,
        IServiceProvider serviceProvider)
        : SimpleEventNotificationService
    {
        /// <summary>
        /// Holds the polling loop so it can be observed or awaited; it stays null until Initialize
        /// runs.
        /// </summary>
        public Task? MonitorTask { get; private set; }

        private const int PageSize = 1000;
        /// <summary>
        /// Highest notification id already emitted; starting at -1 makes the first poll read every
        /// row with a non-negative id, including rows stored before this instance started.
        /// </summary>
        private int latestNotificationFetched = -1;

        public override void Initialize()
        {
            base.Initialize();
            // The loop runs on the thread pool and ends when the host signals ApplicationStopping.
            MonitorTask = Task.Run(() => monitorLoopAsync(appLifetime.ApplicationStopping));
        }

        private async Task monitorLoopAsync(CancellationToken ct)
        {
            logger.LogInformation(EventIds.EventMonitoringStarted, "Event notification monitoring started");
            try {
                while (true) {

                    // Cancelling the token during the delay throws, which leaves the while loop
                    // through the OperationCanceledException handler below.
                    await Task.Delay(appConfig.Value.EventMonitoringInterval, ct);
                    ct.ThrowIfCancellationRequested();

                    try {
                        await refreshAsync(ct);
                    }
                    catch (Exception ex) when (ex is not OperationCanceledException) {
                        logger.LogError(EventIds.EventMonitoringError, ex, "An exception has occurred while fetching latest event notifications");
                        // swallow exceptions so that one error does not stop the loop
                    }
                }
            }
            catch (OperationCanceledException) {
                logger.LogInformation(EventIds.EventMonitoringStopped, "Event notification monitoring stopped");
                // ignore
            }
            catch (Exception ex) {
                // Reached only by an exception outside the refresh call, such as one from reading
                // the interval; the loop then ends for good and MonitorTask completes without a
                // fault because the exception is swallowed.
                logger.LogCritical(EventIds.EventMonitoringCrashed, ex, "Event notification monitoring loop crashed!");
                // swallow exceptions
            }
        }

        private async Task refreshAsync(CancellationToken ct)
        {
            // The repository comes from a fresh scope on every refresh because this service
            // outlives any single scope; disposing the scope releases it.
            using var scope = serviceProvider.CreateScope();
            var entitiesRepository = scope.ServiceProvider.GetRequiredService<EntitiesRepository>();

            List<EventNotification> newNotifications;

            // Reads pages in id order until one comes back short: 2,500 new rows give pages of
            // 1,000, 1,000 and 500, while exactly 1,000 rows need a second query that returns
            // none.
            do {
                newNotifications = await entitiesRepository.EventNotifications.AsNoTracking()
                    .Where(n => n.Id > latestNotificationFetched)
                    .OrderBy(n => n.Id)
                    .Take(PageSize)
                    .ToListAsync(ct);

                foreach (var notification in newNotifications) {
                    await base.EmitAsync(notification.Name);
                    // The marker moves after each emission, so if an emission throws partway
                    // through a page, the rows already emitted are not read again on the next
                    // poll.
                    latestNotificationFetched = notification.Id;
                }
            }
            while (newNotifications.Count == PageSize);
        }

        public override async Task EmitAsync(string eventName)
        {
            // Local waiters wake at once; the stored row reaches other instances on their next
            // poll, and this instance's own loop also reads it back and emits the same name again.
            await base.EmitAsync(eventName);

            // persist to database (to broadcast event to other instances)
            using var scope = serviceProvider.CreateScope();
            var entitiesRepository = scope.ServiceProvider.GetRequiredService<EntitiesRepository>();
            entitiesRepository.AddEntity(new EventNotification {
                Date = DateTimeOffset.Now,
                Name = eventName
            });
            await entitiesRepository.SaveChangesAsync();
        }
    }
}
