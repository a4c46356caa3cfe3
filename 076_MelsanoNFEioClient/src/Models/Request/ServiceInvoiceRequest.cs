/*
 * Body sent to create a service invoice, and also the base class of ServiceInvoiceResponse, so
 * every field here comes back on responses too. Properties map to the camel-case JSON keys named
 * in their attributes.
 */
using Newtonsoft.Json;

namespace Melsano.NFEio.Client.Models.Request
{
    public class ServiceInvoiceRequest
    {
        /// <summary>
        /// Borrower is a full nested object, including its address.
        /// </summary>
        [JsonProperty("borrower")]
        public BorrowerModel Borrower { get; set; }

        [JsonProperty("cityServiceCode")]
        public string CityServiceCode { get; set; }

        [JsonProperty("cnaeCode")]
        public string CnaeCode { get; set; }

        [JsonProperty("federalServiceCode")]
        public string FederalServiceCode { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// ServicesAmount is a non-nullable double, so leaving it unset sends 0.
        /// </summary>
        [JsonProperty("servicesAmount")]
        public double ServicesAmount { get; set; }

        [JsonProperty("rpsSerialNumber")]
        public string RpsSerialNumber { get; set; }

        [JsonProperty("taxationType")]
        public string TaxationType { get; set; }

        /// <summary>
        /// The ISS rate and amount are nullable, so unlike ServicesAmount they can stay null when
        /// not set.
        /// </summary>
        [JsonProperty("issRate")]
        public double? IssRate { get; set; }

        [JsonProperty("issTaxAmount")]
        public double? IssTaxAmount { get; set; }

        /// <summary>
        /// Each withheld amount is a separate nullable value per tax, so a tax that does not apply
        /// can stay null.
        /// </summary>
        [JsonProperty("irAmountWithheld")]
        public double? IrAmountWithheld { get; set; }

        [JsonProperty("pisAmountWithheld")]
        public double? PisAmountWithheld { get; set; }

        [JsonProperty("cofinsAmountWithheld")]
        public double? CofinsAmountWithheld { get; set; }

        [JsonProperty("csllAmountWithheld")]
        public double? CsllAmountWithheld { get; set; }

        [JsonProperty("inssAmountWithheld")]
        public double? InssAmountWithheld { get; set; }

        [JsonProperty("issAmountWithheld")]
        public double? IssAmountWithheld { get; set; }

        [JsonProperty("othersAmountWithheld")]
        public double? OthersAmountWithheld { get; set; }

        [JsonProperty("approximateTax")]
        public ApproximateTaxModel ApproximateTax { get; set; }

        [JsonProperty("additionalInformation")]
        public string AdditionalInformation { get; set; }
    }
}
