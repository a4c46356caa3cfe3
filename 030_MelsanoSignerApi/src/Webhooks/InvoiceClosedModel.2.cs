using Melsano.Signer.Api.Billing;
using Melsano.Signer.Api.Invoices;
using Melsano.Signer.Api.Organizations;
using System.Collections.Generic;

namespace Melsano.Signer.Api.Webhooks
{

    /// <summary>
    /// Invice information for webhook purposes.
    /// </summary>
    public class InvoiceClosedModel
    {
        /// <summary>
        /// Id da fatura
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Mês para o qual a fatura foi emitida
        /// </summary>
        public int Month { get; set; }

        /// <summary>
        /// Ano para o qual a fatura foi emitida
        /// </summary>
        public int Year { get; set; }

        /// <summary>
        /// Valor cobrado na fatura
        /// </summary>
        public decimal Value { get; set; }

        /// <summary>
        /// Unidade específica cobrada na fatura
        /// </summary>
        public List<InvoiceTotalModel> InvoiceTotals { get; set; }

        /// <summary>
        /// Organização para a qual a fatura foi emitida.
        /// </summary>
        public OrganizationInfoModel Organization { get; set; }

        /// <summary>
        /// Informações de faturamento
        /// </summary>
        public BillingInformationModel BillingInformation { get; set; }

        /// <summary>
        /// Espaço total utilizado no período da fatura.
        /// </summary>
        public long TotalStorageUsed { get; set; }

    }
}
