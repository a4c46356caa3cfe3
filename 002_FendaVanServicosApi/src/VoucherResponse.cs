/*
 * Returns a single voucher as a plain string.
 */
namespace FendaVan.Servicos.Api
{
    public class VoucherResponse
    {
        public string Voucher { get; set; }
    }
}
