/*
 * Adds a registration authority id and a place type. Both are non-nullable, so they default to an
 * empty Guid and the enum's zero value.
 */
using Melsano.AmpliaRegNg.Api.Attributes;
using Melsano.AmpliaRegNg.Api.Orders;
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.ServicePlaces
{
    public class ServicePlaceCreateRequest : ServicePlaceBaseRequest
    {
        public Guid RegistrationAuthorityId { get; set; }

        public ServicePlaceTypes Type { get; set; }
    }
}
