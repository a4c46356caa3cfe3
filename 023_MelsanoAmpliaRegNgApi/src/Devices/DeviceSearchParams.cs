/*
 * Paged device search filters: the certification authority id is a non-nullable Guid, while
 * registration authority, service place, alias and status are nullable or optional.
 */
using System;
using Melsano.Spa.Api;

namespace Melsano.AmpliaRegNg.Api.Devices
{
    public class DeviceSearchParams : PaginatedSearchParams
    {
        public Guid CertificationAuthorityId { get; set; }

        public Guid? RegistrationAuthorityId { get; set; }

        public Guid? ServicePlaceId { get; set; }

        public string Alias { get; set; }

        public DeviceStatus? Status { get; set; }
    }
}
