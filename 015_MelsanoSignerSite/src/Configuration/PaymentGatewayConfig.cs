using Melsano.Signer.Api;
using Melsano.Signer.Site.Configuration;

namespace Melsano.Signer.Site.Configuration
{
    /// <summary>
    /// Gateway defaults to the enum's zero value when it is not configured.
    /// </summary>
    public class PaymentGatewayConfig
    {
        public bool Enabled { get; set; }
        // Customer's payments gateway
        public PaymentGatewayTypes Gateway { get; set; }

        /// <summary>
        /// All due periods are counted in days.
        /// </summary>
        public int DueDays { get; set; } = 10;
        public int InvoiceDueDays { get; set; } = 1;
        public int BillingPlanDueDays { get; set; } = 2;
        // Invoices with less than "MinInvoiceValue" will be closed with 0 transactions
        public decimal MinInvoiceValue { get; set; } = 1;

        /// <summary>
        /// Defaults to one year (365 days) of history.
        /// </summary>
        public int OperationHistoryRetentionDays { get; set; } = 365;

        /// <summary>
        /// Product's name to be displayed in payment gateway invoice
        /// </summary>
        public string InvoiceProductName { get; set; }
    }
}
