/*
 * Plain set of certificate-request subject fields plus key size and key algorithm, with no
 * validation attributes. KeySize stays 0 when unset.
 */
namespace Melsano.AmpliaRegNg.Api.Orders {
    public class CsrModel {
        public string CommonName { get; set; }
        public string OrganizationUnit { get; set; }
        public string Organization { get; set; }
        public string CountryCode { get; set; }
        public string SerialNumber { get; set; }
        public string Locality { get; set; }
        public string State { get; set; }
        public int KeySize { get; set; }
        public string KeyAlgorithm { get; set; }
    }
}
