/*
 * Payment outcome; FailReason is nullable and stays null when unset.
 */
namespace FendaVan.Servicos.Api.NotaryServices
{
    public class NotaryPaymentResult
    {
        public bool Success { get; set; }
        public PaymentFailReasons? FailReason { get; set; }
    }
}
