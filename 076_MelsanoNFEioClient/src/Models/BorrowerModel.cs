/*
 * JSON shape of the invoice borrower, sent inside ServiceInvoiceRequest and read back on
 * responses.
 */
using System;
using Newtonsoft.Json;

namespace Melsano.NFEio.Client.Models
{
    public class BorrowerModel
    {
        [JsonProperty("parentId")]
        public string ParentId { get; set; }

        /// <summary>
        /// Type is carried as free text here, not as a BorrowerTypes value.
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("federalTaxNumber")]
        public long FederalTaxNumber { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("address")]
        public AddressModel Address { get; set; }

        /// <summary>
        /// Nullable, so an absent timestamp reads back as null instead of DateTimeOffset's default
        /// value.
        /// </summary>
        [JsonProperty("createdOn")]
        public DateTimeOffset? CreatedOn { get; set; }

        [JsonProperty("modifiedOn")]
        public DateTimeOffset? ModifiedOn { get; set; }

    }
}
