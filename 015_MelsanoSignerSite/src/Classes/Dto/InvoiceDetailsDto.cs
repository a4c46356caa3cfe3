/*
 * Invoice totals, billing information, price table and prepaid-plan flag, stored as UTF-8 JSON
 * bytes through Newtonsoft.Json.
 */
using System.Collections.Generic;
using System.Text;
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Api.Invoices;
using Melsano.Signer.Api.Transactions;
using Newtonsoft.Json;

namespace Melsano.Signer.Site.Classes.Dto;

public class InvoiceDetailsDto
{
    public List<InvoiceTotalModel> Totals { get; set; }
    public BillingInformationModel Information { get; set; }
    public List<TransactionPriceModel> PriceTable { get; set; }
    public bool HasPrepaidPlan { get; set; }
    public byte[] Serialize()
    {
        return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(this));
    }
    /// <summary>
    /// Reverses Serialize: it decodes the bytes as UTF-8 and then parses the JSON.
    /// </summary>
    public static InvoiceDetailsDto Deserialize(byte[] json)
    {
        return JsonConvert.DeserializeObject<InvoiceDetailsDto> (Encoding.UTF8.GetString(json));
    }
}
