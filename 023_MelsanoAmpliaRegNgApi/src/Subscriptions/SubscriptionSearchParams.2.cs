/*
 * Abstract filter set added to the shared paginated search parameters. Every filter is a string or
 * nullable, so each can be left unset.
 */
using Melsano.Spa.Api;
using Newtonsoft.Json;
using System;

namespace Melsano.AmpliaRegNg.Api.Subscriptions
{
    public abstract class SubscriptionSearchParams : PaginatedSearchParams
    {
        public string Name { get; set; }

        public string CorporateName { get; set; }

        public string State { get; set; }

        public string City { get; set; }

        public DateTimeOffset? CreationDate { get; set; }

        public SubscriptionStatus? Status { get; set; }
    }
}
