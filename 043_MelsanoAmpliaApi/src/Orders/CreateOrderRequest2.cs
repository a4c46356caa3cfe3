using Melsano.Amplia.Api.CertificateFormatting;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Api.Orders
{
    /// <summary>
    /// <para>Models a request to create an order with specified free fields.</para>
    /// <para>
    /// A client may select a Template whose values will define the underlying Subject Template to be issued, and/or select a Certificate
    /// (by its serial number) to have its metadata copied and thus some of the underlying Subject Template fields filled.
    /// </para>
    /// </summary>
    public abstract class BaseCreateOrderRequest2
    {
        /// <summary>
        /// Only required when no default Certificate Authority has been configured for the subscription involved in the flow.
        /// </summary>
        public Guid? CAId { get; set; }

        /// <summary>
        /// The identifier of the Template to use.
        /// </summary>
        public Guid? TemplateId { get; set; }

        /// <summary>
        /// Not required when a template or a reference CA is specified. If neither, then this field is required,
        /// and if both, the issued certificate will have its kind (Authentication, Signature or Dual Use) set to
        /// the most permissive characteristics allowed by both the Certificate Authority and Template.
        /// </summary>
        public CertificateKinds? Kind { get; set; }

        /// <summary>
        /// Optional. The binary CMS-encoded signed bytes of one of the caller's valid Certificates, from which the Order
        /// will inherit some characteristics such as Certificate Authority, Template, Kind and Key Media.
        /// </summary>
        public byte[] CopyFromCertificate { get; set; }

        /// <summary>
        /// Upper bound of the certificate's validity period; this contract does not check it
        /// against Validity or ValidityStart.
        /// </summary>
        public DateTimeOffset? ValidityEnd { get; set; }

        /// <summary>
        /// Validity expressed as a duration; this contract does not check it against ValidityEnd.
        /// </summary>
        public TimeSpan? Validity { get; set; }
        /// <summary>
        /// Start of the certificate's validity period; null leaves the start to the service.
        /// </summary>
        public DateTimeOffset? ValidityStart { get; set; }

        /// <summary>
        /// Capped at 50 characters by the MaxLength validation.
        /// </summary>
        [MaxLength(50)]
        public string PolicyOid { get; set; }

        /// <summary>
        /// Capped at 200 characters by the MaxLength validation.
        /// </summary>
        [MaxLength(200)]
        public string PolicyStatementUrl { get; set; }

        /// <summary>
        /// User notice texts for the single policy given by PolicyOid.
        /// </summary>
        public List<string> PolicyUserNotices { get; set; }

        /// <summary>
        /// A list of policies, each a CertificatePolicyModel; this contract does not check it
        /// against the single-policy fields above.
        /// </summary>
        public List<CertificatePolicyModel> Policies { get; set; }

        /// <summary>
        /// Determines whether the account will wait until the certificate is approved to actually issue.
        /// </summary>
        public bool IssuePendingApproval { get; set; }

        /// <summary>
        /// Optional parameter. Used in Certificate Template to request a specific serial number for the resulting certificate.
        /// </summary>
        [MaxLength(40)]
        [RegularExpression(@"^[0-9]+$")]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Optional parameter. Used in conjunction with SerialNumber.
        /// </summary>
        public DigestAlgorithms? DigestAlgorithm { get; set; }
    }

    /// <summary>
    /// Order fields for a traditional certificate.
    /// </summary>
    public class CreateOrderRequest2 : BaseCreateOrderRequest2
    {
        /// <summary>
        /// Parameters specific to the order's certificate format.
        /// </summary>
        [Required]
        public object Parameters { get; set; }
    }

    /// <summary>
    /// Order fields for a traditional certificate.
    /// </summary>
    public class CreateOrderRequest2<TParameters> : BaseCreateOrderRequest2
        where TParameters : CertificateParameters
    {
        /// <summary>
        /// Parameters specific to the order's certificate format.
        /// </summary>
        [Required]
        public TParameters Parameters { get; set; }
    }
}
