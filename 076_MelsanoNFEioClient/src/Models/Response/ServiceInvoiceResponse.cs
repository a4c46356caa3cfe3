/*
 * Invoice as returned by the create and get calls. It inherits every request field and adds the
 * server-side id, environment, status, provider data, dates and computed amounts.
 */
using System;
using Melsano.NFEio.Client.Models.Request;
using Newtonsoft.Json;

namespace Melsano.NFEio.Client.Models.Response
{
    public class ServiceInvoiceResponse : ServiceInvoiceRequest
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Environment, FlowStatus and Status are non-nullable enums: a missing key leaves the
        /// first member (Development, CancelFailed, Error), and an unknown string fails
        /// deserialization through StringEnumConverter.
        /// </summary>
        [JsonProperty("environment")]
        public EnvironmentTypes Environment { get; set; }

        [JsonProperty("flowMessage")]
        public string FlowMessage { get; set; }

        [JsonProperty("flowStatus")]
        public FlowStatus FlowStatus { get; set; }

        [JsonProperty("provider")]
        public ProviderModel Provider { get; set; }

        /// <summary>
        /// The coarse invoice state, kept apart from the finer FlowStatus stage above.
        /// </summary>
        [JsonProperty("status")]
        public ServiceInvoiceStatus Status { get; set; }

        [JsonProperty("rpsType")]
        public string RpsType { get; set; }

        [JsonProperty("rpsStatus")]
        public string RpsStatus { get; set; }

        /// <summary>
        /// Nullable, so an absent key reads back as null rather than a default date.
        /// </summary>
        [JsonProperty("issuedOn")]
        public DateTimeOffset? IssuedOn { get; set; }

        [JsonProperty("cancelledOn")]
        public DateTimeOffset? CancelledOn { get; set; }

        /// <summary>
        /// A nullable long, while the inherited RpsSerialNumber is a string.
        /// </summary>
        [JsonProperty("rpsNumber")]
        public long? RpsNumber { get; set; }

        [JsonProperty("deductionsAmount")]
        public double? DeductionsAmount { get; set; }

        [JsonProperty("discountUnconditionedAmount")]
        public double? DiscountUnconditionedAmount { get; set; }

        [JsonProperty("discountConditionedAmount")]
        public double? DiscountConditionedAmount { get; set; }

        [JsonProperty("baseTaxAmount")]
        public double? BaseTaxAmount { get; set; }

        [JsonProperty("amountWithheld")]
        public double? AmountWithheld { get; set; }

        [JsonProperty("amountNet")]
        public double? AmountNet { get; set; }

        /// <summary>
        /// Not nullable, so a missing key leaves default(DateTimeOffset).
        /// </summary>
        [JsonProperty("createdOn")]
        public DateTimeOffset CreatedOn { get; set; }

        [JsonProperty("modifiedOn")]
        public DateTimeOffset ModifiedOn { get; set; }
    }
}
