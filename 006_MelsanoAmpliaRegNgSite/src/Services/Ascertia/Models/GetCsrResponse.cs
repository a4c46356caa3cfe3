/*
 * Holds the CSR text; it has no JsonProperty, so Newtonsoft matches the JSON name without regard
 * to case.
 */
namespace Melsano.AmpliaRegNg.Site.Services.Ascertia.Models
{
    public class GetCsrResponse
    {
        public string Csr { get; set; }
    }
}
