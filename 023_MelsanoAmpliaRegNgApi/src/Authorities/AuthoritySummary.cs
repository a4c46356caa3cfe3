/*
 * List-level authority data: the subscription summary plus corporate name and Cnpj.
 */
using Melsano.AmpliaRegNg.Api.Subscriptions;

namespace Melsano.AmpliaRegNg.Api.Authorities
{
    public class AuthoritySummary : SubscriptionSummary
    {
        public string CorporateName { get; set; }

        public string Cnpj { get; set; }
    }
}
