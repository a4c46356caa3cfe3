/*
 * Request carrying a city, a federative unit and a non-nullable DateTime that is DateTime.MinValue
 * when omitted.
 */
using System;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class OrderGenerateValidationRequest
    {
        public string City { get; set; }
        public string FederativeUnit { get; set; }
        public DateTime CertificateVality { get; set; }
    }
}
