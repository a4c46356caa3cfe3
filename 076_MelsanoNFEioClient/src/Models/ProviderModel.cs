/*
 * JSON shape of the issuing company as returned inside ServiceInvoiceResponse. Optional numbers
 * and dates are nullable, so absent keys read back as null. FederalTaxNumber, CreatedOn and
 * ModifiedOn are not nullable, so a missing key leaves zero or default(DateTimeOffset).
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Melsano.NFEio.Client.Models
{
    public class ProviderModel
    {
        [JsonProperty("tradeName")]
        public string TradeName { get; set; }

        [JsonProperty("openningDate")]
        public DateTimeOffset? OpenningDate { get; set; }

        [JsonProperty("taxRegime")]
        public string TaxRegime { get; set; }

        [JsonProperty("specialTaxRegime")]
        public string SpecialTaxRegime { get; set; }

        [JsonProperty("legalNature")]
        public string LegalNature { get; set; }

        /// <summary>
        /// Null when the key is absent; it is not replaced by an empty list.
        /// </summary>
        [JsonProperty("economicActivities")]
        public List<EconomicActivity> EconomicActivities { get; set; }

        [JsonProperty("companyRegistryNumber")]
        public long? CompanyRegistryNumber { get; set; }

        [JsonProperty("regionalTaxNumber")]
        public long? RegionalTaxNumber { get; set; }

        /// <summary>
        /// Unlike the regional tax and company registry numbers, this one is kept as a string, so
        /// leading zeros and letters survive.
        /// </summary>
        [JsonProperty("municipalTaxNumber")]
        public string MunicipalTaxNumber { get; set; }

        [JsonProperty("issRate")]
        public double? IssRate { get; set; }

        [JsonProperty("parentId")]
        public string ParentId { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Held as a long, so a tax number written with leading zeros comes back without them when
        /// printed.
        /// </summary>
        [JsonProperty("federalTaxNumber")]
        public long FederalTaxNumber { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("address")]
        public AddressModel Address { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("createdOn")]
        public DateTimeOffset CreatedOn { get; set; }

        [JsonProperty("modifiedOn")]
        public DateTimeOffset ModifiedOn { get; set; }
    }
}
