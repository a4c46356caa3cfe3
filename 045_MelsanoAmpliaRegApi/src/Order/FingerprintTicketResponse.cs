/*
 * Carries a single fingerprint Ticket string.
 */
namespace Melsano.AmpliaReg.Api.Order
{
    public class FingerprintTicketResponse
    {
        public string Ticket { get; set; }
    }
}
