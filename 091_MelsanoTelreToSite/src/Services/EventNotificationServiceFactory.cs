/*
 * Picks the event notification implementation from configuration: the in-memory service when the
 * app is set to run as a single instance, otherwise the database-backed one that relays events
 * between instances. Both types are resolved from the container, so each must be registered there
 * or GetRequiredService throws.
 */
using Microsoft.Extensions.Options;
using Melsano.TelreTo.Site.Configuration;

namespace Melsano.TelreTo.Site.Services
{
    /// <summary>
    /// Instantiates the appropriate event notification service given the application's settings.
    /// </summary>
    public class EventNotificationServiceFactory
    {
        private readonly IOptions<AppGeneralConfig> appConfig;
        private readonly IServiceProvider serviceProvider;

        public EventNotificationServiceFactory(IOptions<AppGeneralConfig> appConfig, IServiceProvider serviceProvider)
        {
            this.appConfig = appConfig;
            this.serviceProvider = serviceProvider;
        }

        public IEventNotificationService Create()
        {
            if (appConfig.Value.OptimizeForSingleInstance) {
                return serviceProvider.GetRequiredService<SimpleEventNotificationService>();
            }
            else {
                // if not running in single instance mode, we need to use the DB-backed service
                return serviceProvider.GetRequiredService<DbEventNotificationService>();
            }
        }
    }
}
