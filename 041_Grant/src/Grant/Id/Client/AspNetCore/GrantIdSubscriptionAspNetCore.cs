/*
 * Builds a GrantIdSubscription from the GrantIdOptions that the dependency injection container
 * supplies.
 */
using Microsoft.Extensions.Options;

namespace Grant.Id.Client.AspNetCore
{
    public class GrantIdSubscriptionAspNetCore : GrantIdSubscription
    {
        public GrantIdSubscriptionAspNetCore(IOptions<GrantIdOptions> optionsAccessor) : base(optionsAccessor.Value)
        {
        }
    }
}
