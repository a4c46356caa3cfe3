/*
 * Subscription search parameters with an added Cnpj filter for authorities.
 */
using Melsano.AmpliaRegNg.Api.Subscriptions;

namespace Melsano.AmpliaRegNg.Api.Authorities
{
    public class AuthoritySearchParams : SubscriptionSearchParams
    {
        public string Cnpj { get; set; }

    }
}
