/*
 * Plain data shapes for addresses. AddressModel nests a StateModel that holds the state's code and
 * name. GeoCoordinate keeps latitude and longitude as strings. ReverseAddressResponse wraps a list
 * of ReverseAddressWrapper items, and each item's Address holds the country, municipality and
 * country subdivision.
 */
using System.Collections.Generic;

namespace Melsano.AmpliaRegNg.Api.Addresses
{
    public class AddressModel
    {
        public string Country { get; set; }

        public string ZipCode { get; set; }

        public string Street { get; set; }

        public string Number { get; set; }

        public string District { get; set; }

        public string Complement { get; set; }

        public string City { get; set; }

        public StateModel State { get; set; }
    }

    public class StateModel
    {
        public string Code { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Leaves Code and Name null; the two-argument constructor below sets both in one call.
        /// </summary>
        public StateModel()
        {

        }

        public StateModel(string code, string name)
        {
            Code = code;
            Name = name;
        }
    }

    public class GeoCoordinate
    {
        public string Lat { get; set; }

        public string Lon { get; set; }
    }

    public class ReverseAddressResponse
    {
        /// <summary>
        /// Each result sits one level down in a wrapper, so it is read as
        /// Addresses[i].Address.Municipality; the list stays null until something sets it.
        /// </summary>
        public List<ReverseAddressWrapper> Addresses { get; set; }
    }

    public class ReverseAddressWrapper
    {
        public ReverseAddress Address { get; set; }
    }

    public class ReverseAddress
    {
        public string Country { get; set; }

        public string Municipality { get; set; }

        public string CountrySubdivision { get; set; }
    }

}
