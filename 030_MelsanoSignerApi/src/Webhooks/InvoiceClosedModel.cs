/*
 * Webhook payload for a closed invoice: an int id, month and year, a decimal value, per-total
 * lines, the organization, billing information and storage used as a long.
 */
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Api.Invoices;
using Melsano.Signer.Api.Organizations;
using System.Collections.Generic;

namespace Melsano.Signer.Api.Webhooks
{
    public class InvoiceClosedModel
    {
        public int Id { get; set; }

        public int Month { get; set; }

        public int Year { get; set; }

        public decimal Value { get; set; }

        public List<InvoiceTotalModel> InvoiceTotals { get; set; }

        public OrganizationInfoModel Organization { get; set; }

        public BillingInformationModel BillingInformation { get; set; }

        public long TotalStorageUsed { get; set; }
    }
}
