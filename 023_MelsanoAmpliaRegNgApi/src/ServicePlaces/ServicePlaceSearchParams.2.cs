/*
 * Service place filters on top of the subscription search. The certification authority Id is
 * non-nullable and is Guid.Empty if omitted; the registration authority, regulation and type
 * filters are optional.
 */
using System;

namespace Melsano.AmpliaRegNg.Api.ServicePlaces
{
    public class ServicePlaceSearchParams : Subscriptions.SubscriptionSearchParams
    {
        public Guid CertificationAuthorityId { get; set; }

        public Guid? RegistrationAuthorityId { get; set; }

        public string RegistrationAuthorityCnpj { get; set; }

        public string RegulationProcessNumber { get; set; }

        public string RegulationOfficeNumber { get; set; }

        public ServicePlaceTypes? Type { get; set; }
    }
}
