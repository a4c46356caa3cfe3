/*
 * Declares a postal address as settable strings, from country and zip code down to state code.
 */
namespace Melsano.AmpliaRegNg.Site.Entities;

public interface IAddress
{
    string Country { get; set; }
    string ZipCode { get; set; }
    string Street { get; set; }
    string AddressNumber { get; set; }
    string District { get; set; }
    string AddressComplement { get; set; }
    string City { get; set; }
    string StateCode { get; set; }
}
