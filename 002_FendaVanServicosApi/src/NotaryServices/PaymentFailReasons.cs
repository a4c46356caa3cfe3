/*
 * Payment failure reasons; BadVoucher is 1, so zero names no member.
 */
namespace FendaVan.Servicos.Api.NotaryServices
{
    public enum PaymentFailReasons
    {
        BadVoucher = 1
    }
}
