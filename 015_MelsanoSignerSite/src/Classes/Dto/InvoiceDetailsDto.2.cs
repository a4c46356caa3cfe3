/*
 * Bundles invoice totals, billing information, a price table and a prepaid flag, and stores the
 * whole object as UTF-8 JSON bytes through Newtonsoft.Json.
 */
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Api.Invoices;
using Melsano.Signer.Api.Transactions;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text;

namespace Melsano.Signer.Site.Classes.Dto
{
    public class InvoiceDetailsDto
    {
        public List<InvoiceTotalModel> Totals { get; set; } = null;
        public BillingInformationModel Information { get; set; } = null;
        public List<TransactionPriceModel> PriceTable { get; set; } = null;

        /// <summary>
        /// Informs if subscriber have prepaid prices
        /// </summary>
        public bool HasPrepaidPlan { get; set; } = false;

        public byte[] Serialize() => Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(this));

        /// <summary>
        /// Reverses Serialize: the bytes are decoded as UTF-8 before JSON parsing, so they must
        /// hold UTF-8 JSON such as Serialize produces.
        /// </summary>
        public static InvoiceDetailsDto Deserialize(byte[] json) => JsonConvert.DeserializeObject<InvoiceDetailsDto>(Encoding.UTF8.GetString(json));
    }
}
