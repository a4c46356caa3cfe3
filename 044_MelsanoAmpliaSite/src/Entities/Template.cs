using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Api.Orders;
using Melsano.Amplia.Site.Classes;
using Melsano.Spa.Engine;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Melsano.Amplia.Site.Entities
{
    /// <summary>
    /// Certificate template of a subscription; enum and list settings are stored as codes or JSON
    /// text behind unmapped typed properties.
    /// </summary>
    public class Template
    {
        private string name;

        [Key]
        public Guid Id { get; set; }

        public Guid SubscriptionId { get; set; }

        public Subscription Subscription { get; set; }

        public List<Order> Orders { get; set; }

        /// <summary>
        /// The template name
        /// </summary>
        [Required]
        [MaxLength(100)]
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                // NormalizedName is only written here, so it always follows Name.
                NormalizedName = value?.DbNormalize();
            }
        }

        /// <summary>
        /// The template name normalized for database optimization.
        /// </summary>
        [MaxLength(100)]
        public string NormalizedName { get; private set; }

        /// <summary>
        /// Whether this template is marked as deleted, and shouldn't appear in client applications.
        /// </summary>
        public bool IsDeleted { get; set; }

        /// <summary>
        /// The subscription this template belongs to.
        /// </summary>
        [NotMapped]
        public SubscriptionSpecifier SubscriptionSpecifier
        {
            get { return new SubscriptionSpecifier(SubscriptionId); }
            // Writes the normal subscription id of the specifier; the getter always builds a
            // specifier from the stored id.
            set { SubscriptionId = value.NormalSubscriptionId; }
        }

        /// <summary>
        /// The kind of issued certificate.
        /// </summary>
        [NotMapped]
        public CertificateKinds Kind { get; set; }

        /// <summary>
        /// The kind of issued certificate, as an encoded string.
        /// </summary>
        [Required]
        [MaxLength(2)]
        public string KindCode
        {
            get { return EnumEncoding.GetCode(Kind); }
            // The column holds the short code and the enum is rebuilt on load, so changing enum
            // codes breaks existing rows.
            set { Kind = EnumEncoding.GetValue<CertificateKinds>(value); }
        }

        /// <summary>
        /// Whether this is a PK template.
        /// </summary>
        public bool IsPK => Kind == CertificateKinds.PK;

        /// <summary>
        /// The desired output format for issued certificates.
        /// </summary>
        [NotMapped]
        public CertificateFormats Format { get; set; }

        /// <summary>
        /// The desired output format for issued certificates, as an encoded string
        /// </summary>
        [Required]
        [MaxLength(8)]
        public string FormatCode
        {
            get { return EnumEncoding.GetCode(Format); }
            // The format is stored as a code of at most 8 characters and decoded back into Format
            // on load.
            set { Format = EnumEncoding.GetValue<CertificateFormats>(value); }
        }

        /// <summary>
        /// How long should issued certificates be valid.
        /// (If <see cref="AllowCustomValidity"/> is true, this is the default value and can be overridden at request creation. If not, this is the actual validity of issued certificates.)
        /// </summary>
        [NotMapped]
        public TimeSpan? Validity { get; set; }

        /// <summary>
        /// <inheritdoc cref="Validity"/>, stored as seconds.
        /// </summary>
        public int? ValiditySeconds
        {
            // Fractional seconds are dropped by the int cast, so 90.7 seconds is stored as 90;
            // spans above int.MaxValue seconds, about 68 years, overflow.
            get { return Validity.HasValue ? (int)Validity.Value.TotalSeconds : null; }
            set { Validity = value.HasValue ? TimeSpan.FromSeconds(value.Value) : null; }
        }

        /// <summary>
        /// Whether custom validity is supported in this template.
        /// If true, the Validity property is the default value, and can be set at issue time.
        /// </summary>
        public bool AllowCustomValidity { get; set; }

        /// <summary>
        /// Structured template parameters encoded as json
        /// </summary>
        public string ParametersJson { get; set; }

        /// <summary>
        /// decode <see cref="ParametersJson"/>
        /// </summary>
        public TemplateParameters GetParameters()
        {
            // Null or empty text gives null parameters instead of a decode attempt.
            return string.IsNullOrEmpty(ParametersJson) ? null : TemplateParameters.DecodeJson(ParametersJson);
        }

        /// <summary>
        /// set <see cref="ParametersJson"/>
        /// </summary>
        public void SetParameters(TemplateParameters templateParams)
        {
            // Null parameters clear the column.
            ParametersJson = templateParams != null ? TemplateParameters.Encode(templateParams) : null;
        }

        /// <summary>
        /// OID of the certificate policy to embed into issued certificates
        /// </summary>
        [MaxLength(50)]
        public string PolicyOid { get; set; }

        /// <summary>
        /// URL of the certificate policy qualifier statement to embed into issued certificates
        /// </summary>
        [MaxLength(200)]
        public string PolicyStatementUrl { get; set; }

        /// <summary>
        /// User notices of the certificate policy qualifier statement to embed into issued certificates
        /// </summary>
        [NotMapped]
        public List<string> PolicyUserNotices { get; set; }

        /// <summary>
        /// <see cref="PolicyUserNotices"/> serialized as JSON text
        /// </summary>
        public string PolicyUserNoticesJson
        {
            get { return PolicyUserNotices != null ? JsonConvert.SerializeObject(PolicyUserNotices) : null; }
            // An empty string is not treated as null here and goes to the deserializer.
            set { PolicyUserNotices = value != null ? JsonConvert.DeserializeObject<List<string>>(value) : null; }
        }

        /// <summary>
        /// Additional certificate policies to issue the certificate with.
        /// The first one is the "main" certificate policy.
        /// Client perspective.
        /// </summary>
        [NotMapped]
        public List<CertificatePolicyModel> AdditionalPolicies { get; set; }

        /// <summary>
        /// AdditionalPolicies serialized as JSON text
        /// </summary>
        public string AdditionalPoliciesJson
        {
            get { return AdditionalPolicies != null ? JsonConvert.SerializeObject(AdditionalPolicies) : null; }
            set { AdditionalPolicies = value != null ? JsonConvert.DeserializeObject<List<CertificatePolicyModel>>(value) : null; }
        }

        /// <summary>
        /// Certificate policies to issue the certificate with, combining <see cref="PolicyOid"/>, <see cref="PolicyStatementUrl"/> and <see cref="AdditionalPolicies"/>.
        /// The first one is the "main" certificate policy.
        /// Client perspective.
        /// </summary>
        [NotMapped]
        public List<CertificatePolicyModel> AllPolicies
        {
            // The main policy comes first, built from the three Policy columns, and only when
            // PolicyOid is non-empty; the additional policies follow in stored order.
            get
            {
                var policies = new List<CertificatePolicyModel>();
                if (!string.IsNullOrEmpty(PolicyOid))
                {
                    policies.Add(new CertificatePolicyModel { Oid = PolicyOid, StatementUrl = PolicyStatementUrl, UserNotices = PolicyUserNotices });
                }
                if (AdditionalPolicies != null)
                {
                    policies.AddRange(AdditionalPolicies);
                }
                return policies;
            }
            set
            {
                // A null list is handled like an empty one and clears all policy columns.
                var val = value ?? new List<CertificatePolicyModel>();
                if (val.Any())
                {
                    // The first entry fills the main policy columns and the rest go to
                    // AdditionalPolicies; for three policies, one goes to the columns and two to
                    // the list.
                    var mainPolicy = val.First();
                    PolicyOid = mainPolicy.Oid;
                    PolicyStatementUrl = mainPolicy.StatementUrl;
                    PolicyUserNotices = mainPolicy.UserNotices;
                    // A single policy leaves an empty list, not null, so the stored JSON is "[]".
                    AdditionalPolicies = val.Skip(1).ToList();
                }
                else
                {
                    PolicyOid = null;
                    PolicyStatementUrl = null;
                    PolicyUserNotices = null;
                    AdditionalPolicies = null;
                }
            }
        }
    }

    /// <summary>
    /// Template with key settings used only for PK templates.
    /// </summary>
    public class PKTemplate : Template
    {
        /// <summary>
        /// For PK templates, the key usage constraint, if any.
        /// </summary>
        public KeyMediaFlags? KeyMediaConstraints { get; set; }

        /// <summary>
        /// For PK templates, the minimum key size, in bits, if any.
        /// </summary>
        public int? MinimumKeySize { get; set; }

        /// <summary>
        /// For PK templates, the default key size, in bits.
        /// </summary>
        public int DefaultKeySize { get; set; } = 0;

        /// <summary>
        /// For PK templates, whether to require a signature from the requesting account, over a key signing agreement.
        /// </summary>
        public bool RequireAgreementSignature { get; set; }

        public PKTemplate()
        {
        }
    }
}
