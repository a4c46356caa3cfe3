/*
 * Request to start Adss certificate issuing for the session in State with a Pin; both are
 * required.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders.Adss
{
    public class StartAdssCertificateIssuingRequest
    {
        [Required]
        public string State { get; set; }
        [Required]
        public string Pin { get; set; }
    }
}
