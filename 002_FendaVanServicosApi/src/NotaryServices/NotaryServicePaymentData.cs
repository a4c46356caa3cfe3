/*
 * Pays for a service with a voucher string, which is required.
 */
using System.ComponentModel.DataAnnotations;

namespace FendaVan.Servicos.Api.NotaryServices
{
    public class NotaryServicePaymentData
    {
        [Required]
        public string Voucher { get; set; }
    }
}
