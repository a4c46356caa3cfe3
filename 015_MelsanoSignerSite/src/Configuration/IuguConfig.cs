/*
 * Holds the Iugu account and API credentials, the accepted payment methods and a request rate cap.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Site.Configuration
{
    public class IuguConfig
    {
        // chave account_id obtida no iugu
        public string AccountId { get; set; }
        // Habilita o ambiente de teste
        public bool TestMode { get; set; }
        public int CloseInvoiceJobDelayInSeconds { get; set; } = 3;

        public string ApiToken { get; set; }

        public string WebhooksAuthKey { get; set; }

        public string PaymentMethods { get; set; } = "credit_card,bank_slip,pix";
        public int MaxRequestsPerMinute { get; set; } = 50;
    }

    public static class IuguConfigExtensions
    {
        public static List<string> GetPaymentMethods(this IuguConfig config)
        {
            // A null value is treated as empty. Empty segments from doubled commas are dropped and
            // each entry is trimmed, so "credit_card, pix" gives ["credit_card", "pix"].
            return (config.PaymentMethods ?? "")
                .Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(a => a.Trim())
                .ToList();
        }
    }
}
