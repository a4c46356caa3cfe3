using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Business;
using Melsano.Spa.Engine;

namespace Melsano.TelreTo.Site.Services
{
    /// <summary>
    /// A service to register application events.
    /// </summary>
    public class EventService
    {
        private readonly Lazy<BusinessService> businessService;

        public void AddEvent(EventTypes type, EntityTypes entityTypes, Guid entityId, SubscriptionSpecifier subscription, string details = null)
        {
            businessService.Value.AddEntityEvent(type, entityTypes, entityId, subscription, details);
        }
    }
}
