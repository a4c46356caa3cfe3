/*
 * SSL holder values: serial number, country, organization and unit, a primary DNS name with a list
 * of alternative names, state, locality, street, an optional business category and an EV country
 * code.
 */
using System.Collections.Generic;

namespace Melsano.AmpliaRegNg.Api.Holders
{
    public class SslHolderParameters
    {
        public string SerialNumber { get; set; }
        public string CountryCode { get; set; }
        public string Organization { get; set; }
        public string OrganizationUnit { get; set; }
        public string PrimaryDnsName { get; set; }
        public string State { get; set; }
        public string Locality { get; set; }
        public string StreetAddress { get; set; }
        public List<string> AlternativeDnsNames { get; set; }
        public BusinessCategories? BusinessCategory { get; set; }
        public string EVCountryCode { get; set; }
    }
}
