/*
 * Receives Iugu error payloads read by Newtonsoft.Json, with each snake_case field holding its
 * list of error messages, plus two flags filled only by code. ToString writes the object back to
 * JSON without those flags.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Melsano.Signer.Site.Services.Payments.Iugu
{
    public class IuguErrorTemplate : IGatewayErrorTemplate
    {
        [JsonProperty("zip_code")]
        public List<string>? CustomerZipCode { get; set; }

        [JsonProperty("street")]
        public List<string>? CustomerStreet { get; set; }

        [JsonProperty("district")]
        public List<string>? CustomerNeighborhood { get; set; }

        [JsonProperty("token")]
        public List<string>? CardToken { get; set; }

        [JsonProperty("description")]
        public List<string>? CardDescription { get; set; }

        [JsonProperty("due_date")]
        public List<string>? InvoiceDueDate { get; set; }

        [JsonProperty("order_id")]
        public List<string>? InvoiceOrderId { get; set; }

        /// <summary>
        /// JsonIgnore keeps this flag out of both reading and writing.
        /// </summary>
        [JsonIgnore]
        public bool InvoiceIsAlreadyPaid { get; set; }

        [JsonIgnore]
        public bool? UnknownError { get; set; }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
