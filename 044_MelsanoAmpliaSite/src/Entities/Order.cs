using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Api.Orders;
using Melsano.Amplia.Api.Templates;
using Melsano.Amplia.Site.Classes;
using Melsano.Pki;
using Melsano.Spa.Engine;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Site.Entities
{
    /// <summary>
    /// Storage record for a certificate order, with its kind, format, policies, validity window and
    /// issuance attempt counters.
    /// </summary>
    public class Order
    {
		public const int AliasMaxLength = 200;

		[Key]
		public Guid Id { get; set; }

		public Guid SubscriptionId { get; set; }

		public Subscription Subscription { get; set; }

		[System.ComponentModel.DataAnnotations.Schema.NotMapped]
		public SubscriptionSpecifier SubscriptionSpecifier => new SubscriptionSpecifier(SubscriptionId);

		public Guid CAId { get; set; }

		public CA CA { get; set; }

		public Guid? TemplateId { get; set; }

		public Template Template { get; set; }

		[System.ComponentModel.DataAnnotations.Schema.NotMapped]
		public CertificateKinds Kind { get; set; }

		/// <summary>
		/// Kind is stored as a short code of at most 2 characters through EnumEncoding, so every
		/// CertificateKinds value needs a code that fits this length.
		/// </summary>
		[Required]
		[MaxLength(2)]
		public string KindCode
		{
			get => EnumEncoding.GetCode(this.Kind);
			set => this.Kind = EnumEncoding.GetValue<CertificateKinds>(value);
		}

		public bool IsPK => this.Kind == CertificateKinds.PrimitiveCertificate;

		/// <summary>todo pedido deve ter um formato associado a ele</summary>
		[System.ComponentModel.DataAnnotations.Schema.NotMapped]
		public CertificateFormats Format { get; set; }

		/// <summary>
		/// Format is stored as an EnumEncoding code of at most 8 characters.
		/// </summary>
		[Required]
		[MaxLength(8)]
		public string FormatCode
		{
			get => EnumEncoding.GetCode(this.Format);
			set => this.Format = EnumEncoding.GetValue<CertificateFormats>(value);
		}

		[System.ComponentModel.DataAnnotations.Schema.NotMapped]
		public DateTimeOffset DateCreated { get; set; }
		public DateTime DateCreatedUtc
		{
			get => DateCreated.UtcDateTime;
			set => DateCreated = new DateTimeOffset(value, TimeSpan.Zero);
		}

        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
		public DateTimeOffset? DateDeleted { get; set; }
		public DateTime? DateDeletedUtc
		{
			get => DateDeleted?.UtcDateTime;
			set => DateDeleted = value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null;
		}

        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
		public bool IsDeleted => DateDeleted != null;

		public Guid? CertificateId { get; set; }

		public Certificate Certificate { get; set; }


		/// <summary>Alias do certificado a ser emitido</summary>
		[MaxLength(AliasMaxLength)]
		public string Alias { get; set; }

		[MaxLength(100)]
		public string CertificateType { get; set; }

		[MaxLength(50)]
		public string SubjectIdentifier { get; set; }

		[MaxLength(200)]
		public string SubjectDisplayName { get; set; }

		[MaxLength(200)]
		public string EmailAddress { get; set; }

		[MaxLength(20)]
		public string PhoneNumber { get; set; }

		[System.ComponentModel.DataAnnotations.Schema.NotMapped]
		public List<string> Keywords { get; set; }
		/// <summary>
		/// Unlike the other JSON columns, null Keywords are saved as an empty list, and a null or
		/// empty column reads back as an empty list, never null.
		/// </summary>
		public string KeywordsJson
		{
			get => JsonConvert.SerializeObject(this.Keywords ?? new List<string>());
			set => Keywords = !string.IsNullOrEmpty(value) ? Util.DecodeKeywordsJson(value) : new List<string>();
		}


		/// <summary>Secret para desbloqueio da emissão do certificado</summary>
		[MaxLength(32)]
        public string Secret { get; set; }

		/// <summary>When the secret stops unlocking the issue (null: never).</summary>
		public DateTimeOffset? SecretExpiresOn { get; set; }

		/// <summary>The media the order's key may be kept on (the pending-orders filter matches each one).</summary>
		public KeyMediaFlags KeyMedia { get; set; }


        // Parameters / Additional data description - PARAMETERS
        public string ParametersJson { get; set; }

		/// <summary>
		/// Additional parameters in JSON format that contain additional information related to the order; the actual contents of this property depends on the certificate kind (CertificateKinds.PrimitiveCertificate/CertificateKinds.Signature/CertificateKinds.TimestampCertificate)
		/// </summary>
		public CertificateParameters GetParameters()
        {
            // An empty ParametersJson means the order has no parameters, so null is returned
            // instead of decoding.
            if (string.IsNullOrEmpty(this.ParametersJson))
                return null;
            else
                return CertificateParameters.DecodeJson(this.ParametersJson);
        }
        public void SetParameters(CertificateParameters certParams)
        {
            this.ParametersJson = certParams != null ? CertificateParameters.Encode(certParams) : null;
        }

        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public DateTimeOffset? ValidityEnd { get; set; }

        public DateTime? ValidityEndUtc
        {
            get => ValidityEnd?.UtcDateTime;
            set => ValidityEnd = value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null;
        }

        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public DateTimeOffset? ValidityStart { get; set; }

        public DateTime? ValidityStartUtc
        {
            get => ValidityStart?.UtcDateTime;
            set => ValidityStart = value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null;
        }

        /// <summary>
        /// Once a certificate is linked to the order, it can be neither deleted nor edited.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public bool CanDelete => !this.CertificateId.HasValue;

		[System.ComponentModel.DataAnnotations.Schema.NotMapped]
		public bool CanEdit => !this.CertificateId.HasValue;

		/// <summary>quantas vezes o cliente chamou IssueCertificate (inclui
		/// apenas as confirmações válidas, que passaram pela senha)</summary>
		public int IssueAttempts { get; set; }

		/// <summary>quantas vezes o cliente chamou ConfirmOrderIssue (inclui as
		/// confirmações válidas que deram senha errada)</summary>
		public int ConfirmAttempts { get; set; }

		/// <summary>quantas vezes o cliente acertou a senha mas o confirmOrderIssue
        /// falhou por algum outro motivo (erro interno, etc)</summary>
		public int ConfirmFailures { get; set; }

		/// <summary>indica se a aplicação bloqueou este pedido para emissão
		/// porque ele excedeu o número de tentativas</summary>
        public bool IsLocked { get; set; }


		/// <summary>user Signer</summary>
		public Guid? SubjectUserId { get; set; }
		public User SubjectUser { get; set; }

		/// <summary>
		/// Returns null when there is no template and throws when the template is of another type,
		/// so a null result means only that there is no template.
		/// </summary>
		public PKTemplate GetPKTemplate()
		{
			if (this.Template == null) return null;
			var templateSignatureKey = this.Template as PKTemplate;
			if (templateSignatureKey == null)
				throw new InvalidOperationException($"The order template ({this.Template.Name}/{this.Template.Id}) is not a {nameof(PKTemplate)}");

			return templateSignatureKey;
		}


		#region Policy PK
		/// <summary>OID of policy</summary>
		[MaxLength(50)]
		public string PolicyOid { get; set; }
		/// <summary>URL of the issuer practice statement for the certificate; optional</summary>
		[MaxLength(200)]
		public string PolicyStatementUrl { get; set; }
		/// <summary>User-visible messages to be displayed with the certificate; optional</summary>
		[System.ComponentModel.DataAnnotations.Schema.NotMapped]
		public List<string> PolicyUserNotices { get; set; }
		public string PolicyUserNoticesJson
		{
			get => PolicyUserNotices == null ? null : JsonConvert.SerializeObject(PolicyUserNotices);
			set => PolicyUserNotices = value == null ? null : JsonConvert.DeserializeObject<List<string>>(value);
		}
		/// <summary>Additional certificate policies; optional</summary>
		[System.ComponentModel.DataAnnotations.Schema.NotMapped]
		public List<CertificatePolicyModel> AdditionalPolicies { get; set; }
		public string AdditionalPoliciesJson
		{
			get => AdditionalPolicies == null ? null : JsonConvert.SerializeObject(AdditionalPolicies);
			set => AdditionalPolicies = value == null ? null : JsonConvert.DeserializeObject<List<CertificatePolicyModel>>(value);
		}


		/// <summary>A list of certificate policies to add to the certificate's policies extension; optional</summary>
		[System.ComponentModel.DataAnnotations.Schema.NotMapped]
		public List<CertificatePolicyModel> AllPolicies
		{
			// The main policy comes first, followed by the additional ones. It is added only when
			// PolicyOid is non-empty, so a StatementUrl or notices set without an OID are left
			// out.
			get
			{
				var policies = new List<CertificatePolicyModel>();

				// main policy
				if (string.IsNullOrEmpty(PolicyOid) == false)
				{
					policies.Add(new CertificatePolicyModel
					{
						Oid = this.PolicyOid,
						StatementUrl = this.PolicyStatementUrl,
						UserNotices = this.PolicyUserNotices,
					});
				}

				// additional policies
				if (AdditionalPolicies != null)
				{
					policies.AddRange(AdditionalPolicies);
				}

				return policies;
			}
			// The first entry fills the Policy* columns and the rest go to AdditionalPolicies. For
			// example, [A, B, C] sets PolicyOid to A.Oid and stores [B, C]. Null or an empty list
			// clears all four.
			set
			{
				var allPolicies = value ?? new List<CertificatePolicyModel>();
				if (allPolicies.Any())
				{
					var principalPolicy = allPolicies.First();
					PolicyOid = principalPolicy.Oid;
					PolicyStatementUrl = principalPolicy.StatementUrl;
					PolicyUserNotices = principalPolicy.UserNotices;
					// With exactly one policy this stores an empty list, not null, so its JSON
					// column holds [] instead of null.
					AdditionalPolicies = allPolicies.Skip(1).ToList();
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

        /// <summary>indica se a emissão está agendada e deve ser processada após aprovação</summary>
		public bool IssuePendingApproval { get; set; }

        /// <summary>Informa o número de série, que deverá possuir no máximo 20 bytes. Se omitido,
        /// será utilizado um número de série aleatório. </summary>
        [MaxLength(40)]
		public string SerialNumber { get; set; }


		#endregion

		#region Issuing
		/// <summary>Digest algorithm to be used to issue the certificate.</summary>
		[System.ComponentModel.DataAnnotations.Schema.NotMapped]
		public DigestAlgorithm DigestAlgorithm { get; set; }

		/// <summary>
		/// An empty or null name reads back as no algorithm; any other name is resolved through
		/// DigestAlgorithm.GetInstanceByName.
		/// </summary>
		[MaxLength(10)]
		public string DigestAlgorithmName { get => DigestAlgorithm?.Name; set => DigestAlgorithm = string.IsNullOrEmpty(value) ? null : DigestAlgorithm.GetInstanceByName(value); }

		#endregion
	}
}
