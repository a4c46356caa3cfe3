/*
 * Request data holding a state, a city and a full-download-link flag.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class AgreementRequest
    {
        public string State { get; set; }
        public string City { get; set; }
        public bool GetFullDownloadLink { get; set; }
    }
}
