/*
 * Holder data that is generic over a country-specific parameters class in TParams. Beside the
 * parameters it holds the id, address, optional birth date and contact.
 */
using System;
using Melsano.AmpliaRegNg.Api.Addresses;
using Melsano.AmpliaRegNg.Api.Contact;

namespace Melsano.AmpliaRegNg.Api.Holders
{
    public class HolderInfoModel<TParams>
    {
        public TParams Parameters { get; set; }
        public Guid Id { get; set; }
        public AddressModel Address { get; set; }
        public DateTime? BirthDate { get; set; }
        public ContactModel Contact { get; set; }
    }
}
