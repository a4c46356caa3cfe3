/*
 * Records application events against an entity by forwarding each call to BusinessService. The
 * business service is fetched from the container only when AddEvent first runs and the same
 * instance is reused afterwards, which lets the two services depend on each other without a cycle
 * at construction time.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Business;
using Melsano.Spa.Engine;
using Microsoft.Extensions.DependencyInjection;

namespace Melsano.TelreTo.Site.Services
{
    /// <summary>
    /// A service to register application events.
    /// </summary>
    public class EventService
    {
        private readonly Lazy<BusinessService> businessService;

        /// <summary>
        /// The business service is resolved on first use, as it also depends on services that use this one.
        /// </summary>
        public EventService(IServiceProvider services)
        {
            businessService = new Lazy<BusinessService>(() => services.GetRequiredService<BusinessService>());
        }

        public void AddEvent(EventTypes type, EntityTypes entityTypes, Guid entityId, SubscriptionSpecifier subscription, string details = null)
        {
            businessService.Value.AddEntityEvent(type, entityTypes, entityId, subscription, details);
        }
    }
}
