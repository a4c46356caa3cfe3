/*
 * Base subscription payload, inherited by ServicePlaceBaseRequest. Name, corporate name, address,
 * contact and responsible person are all required. Only DispatchDate is optional; it is nullable
 * and marked DateOnly.
 */
using Melsano.DataAnnotations;
using Melsano.AmpliaRegNg.Api.Addresses;
using Melsano.AmpliaRegNg.Api.Contact;
using Melsano.AmpliaRegNg.Api.People;
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Subscriptions
{
    public class SubscriptionRequest
    {
        [Required]
        public string Name { get; set; }

        [Required]
        public string CorporateName { get; set; }

        [DateOnly]
        public DateTime? DispatchDate { get; set; }

        [Required]
        public AddressRequest Address { get; set; }

        [Required]
        public ContactData Contact { get; set; }

        [Required]
        public PersonRequest Responsible { get; set; }
    }
}
